/*
 * Column series that highlights the hovered column by sending every other data point to the Dim
 * visual state and returning all of them to Normal when the pointer leaves. OnApplyTemplate runs
 * the base template first, then takes the PlotArea part as the data point host. The Loaded and
 * Unloaded handlers walk that host to attach and detach the mouse handlers. A separate routine
 * fills each Activity's SkewedRunningTime from its running time and raises small values to a floor
 * tied to the total.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.DataVisualization;
using System.Windows.Threading;


namespace SourceCode.Viewflow.Controls
{
    public class VFColumnSeries : ColumnSeries
    {
        private Panel DataPointHost { get; set; }
        private ObjectCollection graphActs = new ObjectCollection();

        public VFColumnSeries()
            : base()
        {
            try
            {
                //Do not remove - prevents theme being lost through inheritance
                DefaultStyleKey = typeof(DataPointSeries);
            }
            catch
            {
                throw;
            }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Must call back to base method
                base.OnApplyTemplate();

                // Both handlers enumerate DataPointHost, so the template must supply a Panel named
                // PlotArea.
                Loaded += new RoutedEventHandler(VFColumnSeries_Loaded);
                Unloaded += new RoutedEventHandler(VFColumnSeries_Unloaded);

                // Get the render area
                DataPointHost = GetTemplateChild("PlotArea") as Panel;
            }
            catch
            {
                throw;
            }
        }

        double skewedColumnFactor;

        void VFColumnSeries_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double maxWidth = this.ActualHeight;
           // At ActualHeight 200 the factor is 0.05. With running times of 100, 1000 and 3000
           // ticks the sum is 4100 and the floor is 205, so the first value becomes 205 and the
           // others keep their ticks.
           skewedColumnFactor = 10 / ActualHeight;
            long sum = 0;

            // DataContext must be an ObjectCollection holding Activity items.
            foreach (Activity a in (DataContext as ObjectCollection))
            {
                sum += a.RunningTime.Ticks;
            }

            // Ticks are copied only for a nonzero total; otherwise the next loop sets every value
            // to 1.
            if (sum != 0)
            {
                foreach (Activity a in (DataContext as ObjectCollection))
                {
                    a.SkewedRunningTime = a.RunningTime.Ticks;
                }
            }


            foreach (Activity b in (DataContext as ObjectCollection))
            {
                if (sum <= 0)
                {
                    b.SkewedRunningTime = 1;
                }
                else 
                {
                    if (b.SkewedRunningTime < (double)sum * skewedColumnFactor)
                    {
                        b.SkewedRunningTime = (double)sum * skewedColumnFactor;
                    }
                }
                
                
            }

            this.Visibility = Visibility.Visible;
        }

        void VFColumnSeries_Unloaded(object sender, RoutedEventArgs e)
        {
            foreach (DataPoint point in DataPointHost.Children)
            {
                // Fresh delegate instances still remove the handlers added on load, because
                // delegates compare equal by target and method.
                point.MouseEnter -= new MouseEventHandler(point_MouseEnter);
                point.MouseLeave -= new MouseEventHandler(point_MouseLeave);
            }
        }

        void VFColumnSeries_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (DataPoint point in DataPointHost.Children)
            {
                point.MouseEnter += new MouseEventHandler(point_MouseEnter);
                point.MouseLeave += new MouseEventHandler(point_MouseLeave);
                point.SizeChanged += new SizeChangedEventHandler(point_SizeChanged);
            }
        }

        void point_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        void point_MouseLeave(object sender, MouseEventArgs e)
        {
            // Enable all data points
            foreach (DataPoint point in DataPointHost.Children)
            {
                VisualStateManager.GoToState(point, "Normal", true);
            }
        }
        void point_MouseEnter(object sender, MouseEventArgs e)
        {
            // Disable all data points except the one that triggered the event
            DataPoint activateDp = sender as DataPoint;
            foreach (DataPoint point in DataPointHost.Children)
            {
                // The comparison is by reference, so the hovered point keeps whatever state it
                // already has.
                if (point != activateDp)
                {
                    VisualStateManager.GoToState(point, "Dim", true);
                }
            }
        }


    }


}
