/*
 * Pie series that dims every slice except the one under the pointer and returns all slices to the
 * Normal visual state when the pointer leaves. It keys its default style to PieSeries.
 * OnApplyTemplate captures the PlotArea template part as the host whose child data points Loaded
 * subscribes to and Unloaded unsubscribes from.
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
    public class VFPieSeries : PieSeries
    {
        private Panel DataPointHost { get; set; }

        public VFPieSeries()
            : base()
        {
            try
            {
                //Do not remove - prevents theme being lost through inheritance
                DefaultStyleKey = typeof(PieSeries);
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

                Loaded += new RoutedEventHandler(VFPieSeries_Loaded);
                Unloaded += new RoutedEventHandler(VFPieSeries_Unloaded);

                // Get the render area
                DataPointHost = GetTemplateChild("PlotArea") as Panel;
            }
            catch
            {
                throw;
            }
        }

        void VFPieSeries_Unloaded(object sender, RoutedEventArgs e)
        {
            foreach (DataPoint point in DataPointHost.Children)
            {
                // New delegate instances still remove the handlers added on load, since delegate
                // equality compares target and method.
                point.MouseEnter -= new MouseEventHandler(point_MouseEnter);
                point.MouseLeave -= new MouseEventHandler(point_MouseLeave);
            }
        }

        void VFPieSeries_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (DataPoint point in DataPointHost.Children)
            {
                point.MouseEnter += new MouseEventHandler(point_MouseEnter);
                point.MouseLeave += new MouseEventHandler(point_MouseLeave);
    
            }
        }

        void point_MouseLeave(object sender, MouseEventArgs e)
        {
            // Enable all data points
            foreach (DataPoint point in DataPointHost.Children)
            {
                // Every point is reset, including the one just left, which undoes all Dim states
                // set on enter.
                VisualStateManager.GoToState(point, "Normal", true);
            }
        }
        void point_MouseEnter(object sender, MouseEventArgs e)
        {
            // Disable all data points except the one that triggered the event
            DataPoint activateDp = sender as DataPoint;
            foreach (DataPoint point in DataPointHost.Children)
            {
                // Only the sender keeps its state; all other slices animate to Dim.
                if (point != activateDp)
                {
                    VisualStateManager.GoToState(point, "Dim", true);
                }
            }
        }


    }


}
