// Stand-in (see the project file): one plotted item of a series: its item and the two values read
// through the series' value paths.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class DataPoint : Control
    {
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(DataPoint), new PropertyMetadata(1d));

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public object DataContextItem { get; internal set; }
        public object IndependentValue { get; internal set; }
        public object DependentValue { get; internal set; }
    }
}
