// Stand-in (see the project file): a series drawn as pie slices.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class PieSeries : DataPointSeries
    {
        /// <summary>The inner radius as a share of the outer (a ring when above 0).</summary>
        public double InternalRadiusRatio { get; set; }

        public double BubbleTopDepth { get; set; }

        /// <summary>The style of the slices.</summary>
        public Style PointStyle
        {
            get { return DataPointStyle; }
            set { DataPointStyle = value; }
        }

        protected override DataPoint CreateDataPoint()
        {
            return new PieDataPoint();
        }
    }
}
