/*
 * Draws a process's activity running times as either a pie chart or a column chart and refreshes
 * them on a timer. GenerateView finds the enclosing ViewContainer and adjusts each activity's
 * Percent and SkewedRunningTime for whichever chart is visible. It then binds both charts to the
 * activities that are not start activities and have a Status above zero. The adjustments depend on
 * the chart's pixel height, so they are redone whenever a chart is resized. Selecting or clicking
 * a data point opens a child window with that activity's details, and sub-process clicks are
 * passed on through SubProcessClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Linq;
using SourceCode.Viewflow.Controls;
using System.Windows.Browser;

namespace SourceCode.Viewflow.SLViewer
{
	public partial class GraphView : UserControl
	{
        ViewContainer main = new ViewContainer();
        Activity SelectedAct;
        public EventHandler SubProcessClicked;
        ObjectCollection graphActs = new ObjectCollection();
        /// <summary>
        /// Smallest column length as a fraction of the longest running time; CalculateSkews
        /// recomputes it from the chart height.
        /// </summary>
        private double skewedColumnFactor = .1;
        /// <summary>
        /// Smallest pie share in percent; CalculateSkews also recomputes it from the chart height.
        /// </summary>
        private double skewedPieFactor = .5;

        DispatcherTimer _myDispatcherTimer = new DispatcherTimer();

        int _refreshtime;

		public GraphView()
		{
			//Required to initialize variables
			InitializeComponent();
        }

        /// <summary>
        /// A 500 pixel chart gives a column floor of 10/500 = 0.02 and a pie floor of 300/500 = 0.6
        /// percent, so taller charts get smaller floors; the null check is on ActivitiesPie
        /// whichever chart is passed.
        /// </summary>
        private void CalculateSkews(Chart chart)
        {
            if (ActivitiesPie != null)
            {
                skewedColumnFactor = 10 / chart.ActualHeight;
                skewedPieFactor = 300 / chart.ActualHeight;
            }
        }

        /// <summary>
        /// The first pass sums the running times and finds the longest, the second turns each into
        /// a percent of the total and copies its ticks, and the third raises values below the
        /// floors. With running times of 1 s and 9 s the percents are 10 and 90; on a 500 pixel
        /// chart the column floor is 9 s × 0.02 = 0.18 s, so both keep their true lengths, while an
        /// activity at 0.1 percent would be lifted to 0.6.
        /// </summary>
        private void CalculateDataPoints(Chart chart)
        {
            long totalTicks = 0;
            long longestTicks = 0;
            foreach (Activity item in main.ActCol)
            {
                if (item.RunningTime != null) { totalTicks += item.RunningTime.Ticks; }

                if (item.RunningTime.Ticks > longestTicks)
                {
                    longestTicks = item.RunningTime.Ticks;
                }

            }

            // When every running time is zero the percents keep their earlier values, and the loop
            // below sets each column to 1.
            if (longestTicks != 0)
            {
                foreach (Activity item in main.ActCol)
                {
                    if (item.RunningTime != null)
                    {
                        item.Percent = (Convert.ToDouble(item.RunningTime.Ticks) / Convert.ToDouble(totalTicks)) * 100;
                        item.SkewedRunningTime = item.RunningTime.Ticks;

                    }
                }
            }

            foreach (Activity item in main.ActCol)
            {
                if (item.RunningTime != null)
                {
                    if (item.Percent < skewedPieFactor)
                    {
                        // Adding the gap sets Percent exactly to the floor.
                        item.Percent += skewedPieFactor - item.Percent;
                    }

                    if (longestTicks <= 0)
                    {
                        item.SkewedRunningTime = 1;
                    }
                    else if (item.SkewedRunningTime < longestTicks * skewedColumnFactor)
                    {
                        item.SkewedRunningTime = longestTicks * skewedColumnFactor;
                    }
                }
            }

        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            _refreshtime = Convert.ToInt32(HtmlPage.Document.GetElementById("ViewFlowRefreshTime").GetAttribute("value"));
            GenerateView();
            // Stops and unhooks the timer from the field initializer or from an earlier Loaded, so
            // only one timer drives refreshes.
            StopTimer();
            _myDispatcherTimer = new DispatcherTimer();
            _myDispatcherTimer.Tick += new EventHandler(Each_Tick);
            // Page values above 15 are used as seconds; anything else, such as 0 or 12, gives 15
            // seconds.
            if (_refreshtime > 15)
            {
                _myDispatcherTimer.Interval = new TimeSpan(0, 0, 0, _refreshtime, 0);
            }
            else
            {
                _myDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 15, 0);
            }
            _myDispatcherTimer.Start();
        } 

        private void LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            // Refreshing stops once the control leaves the visual tree; a later Loaded starts a
            // new timer.
            StopTimer();
        }

        private void GenerateView()
        {
            // The container is looked up again on every refresh rather than kept from the last
            // one.
            main = GetParentContainer();
            if (main != null)
            {
                this.ChartHeader.Text = main.ProcName;

                graphActs.Clear();
                // Only the visible chart's height sets the floors, but the adjusted values are
                // written to the shared Activity objects that both charts show.
                if (ActivitiesPie.Visibility == System.Windows.Visibility.Visible)
                {
                    CalculateSkews(ActivitiesPie);
                    CalculateDataPoints(ActivitiesPie);
                }
                else if (ActivitiesBar.Visibility == System.Windows.Visibility.Visible)
                {
                    CalculateSkews(ActivitiesBar);
                    CalculateDataPoints(ActivitiesBar);
                }

                // graphActs gets the same filtered activities, while the charts bind to the
                // queries below.
                foreach (Activity act in main.ActCol)
                {
                    if (act.IsStart == false && act.Status > 0)
                    {
                        graphActs.Add(act);
                    }
                }

                // Where returns a deferred query, so the filter runs when a chart enumerates its
                // DataContext.
                ActivitiesPie.DataContext = main.ActCol.Where(p => ((p as Activity).IsStart == false && (p as Activity).Status > 0));
                ActivitiesBar.DataContext = main.ActCol.Where(p => ((p as Activity).IsStart == false && (p as Activity).Status > 0));

            }

        }


        private ViewContainer GetParentContainer()
        {
            DependencyObject depObj = VisualTreeHelper.GetParent(this);
            while (depObj != null)
            {
                if (depObj is ViewContainer)
                {
                    return depObj as ViewContainer;
                }
                else
                {
                    depObj = VisualTreeHelper.GetParent(depObj);
                }
            }
            return null;
        }

        private void StopTimer()
        {
            if (this._myDispatcherTimer != null)
            {
                _myDispatcherTimer.Stop();
                this._myDispatcherTimer.Tick -= new EventHandler(Each_Tick);
                this._myDispatcherTimer = null;
            }
        }

        public void Each_Tick(object sender, EventArgs e)
        {
            try
            {
                // This refresh keeps the timer running throughout; an exception stops and detaches
                // it before being rethrown.
                this.GenerateView();
            }
            catch (Exception ee)
            {
                this.StopTimer();
                throw ee;
            }
        }

        private void Activities_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The sender is expected to be a DataPointSeries; when nothing is selected,
            // SelectedItem is null and no window opens.
            DataPointSeries series = sender as DataPointSeries;
            SelectedAct = series.SelectedItem as Activity;
            ShowActivityInfo(SelectedAct);
        }

        private void Activities_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DataPointSeries series = sender as DataPointSeries;
            SelectedAct = series.SelectedItem as Activity;
            ShowActivityInfo(SelectedAct);
        }

        /// <summary>
        /// The form is initialized with the activity and the container's view type name, then shown
        /// in a new child window titled with the activity's display name.
        /// </summary>
        private void ShowActivityInfo(Activity act)
        {
            ActivityInfoForm grid = new ActivityInfoForm();

            if (act != null)
            {

                grid.Initialize(act, main._viewTypeName);
                ViewFlowChildWindow cw = new ViewFlowChildWindow();
                cw.Title = act.DisplayName + " - Details";
                cw.Content = grid;
                cw.Show();
            }
        }

        private void PieButton_Click(object sender, RoutedEventArgs e)
        {
            // The disabled button marks the chart on show, so a click acts only when the pie is
            // hidden: it shows the pie, collapses the columns and re-enables the bar button.
            this.PieButton.IsChecked = false;
            if (PieButton.IsEnabled == true)
            {
                PieButton.IsEnabled = false;
                BarButton.IsEnabled = true;
                BarButton.IsChecked = false;

                ActivitiesPie.Visibility = System.Windows.Visibility.Visible;
                ActivitiesBar.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        private void BarButton_Click(object sender, RoutedEventArgs e)
        {
            // Same switch as PieButton_Click for the column chart, except that BarButton is left
            // checked afterwards.
            this.BarButton.IsChecked = false;
            if (BarButton.IsEnabled == true)
            {
                PieButton.IsEnabled = true;
                BarButton.IsEnabled = false;
                BarButton.IsChecked = true;

                ActivitiesPie.Visibility = System.Windows.Visibility.Collapsed;
                ActivitiesBar.Visibility = System.Windows.Visibility.Visible;
            }

        }

        private void SubProcess_Click(object sender, EventArgs e)
        {
            // Forwards the click to any subscriber of SubProcessClicked with new empty event args.
            if(SubProcessClicked != null)
            {
                SubProcessClicked(sender, new EventArgs());
            }
        }
        private void VFColumnSeries_Loaded(object sender, RoutedEventArgs e)
        {
         
        }
        private void ActivitiesBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The floors depend on ActualHeight, so a resize re-fetches the container and
            // recomputes them before the chart is made visible.
            this.main = GetParentContainer();
            CalculateSkews(ActivitiesBar);
            CalculateDataPoints(ActivitiesBar);
            ActivitiesBar.Visibility = System.Windows.Visibility.Visible;
        }
        private void Bar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (sender as VFColumnSeries).Visibility = System.Windows.Visibility.Visible;
        }

        private void ActivitiesPie_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.main = GetParentContainer();
            CalculateSkews(ActivitiesPie);
            CalculateDataPoints(ActivitiesPie);
            ActivitiesPie.Visibility = System.Windows.Visibility.Visible;
        }
        private void Pie_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (sender as VFPieSeries).Visibility = System.Windows.Visibility.Visible;
        }

        
    }
}
