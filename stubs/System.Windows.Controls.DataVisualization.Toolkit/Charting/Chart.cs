// Stand-in (see the project file): a chart, the series it draws side by side and its legend style.
using System.Collections.ObjectModel;

namespace System.Windows.Controls.DataVisualization.Charting
{
    [System.Windows.Markup.ContentProperty("Series")]
    public class Chart : Control
    {
        private readonly StackPanel _plot = new StackPanel { Orientation = Orientation.Horizontal };

        private readonly ObservableCollection<Series> _series = new ObservableCollection<Series>();

        public Chart()
        {
            Series.CollectionChanged += (sender, e) =>
            {
                _plot.Children.Clear();
                foreach (var series in Series)
                    _plot.Children.Add(series);
            };
            AddVisualChild(_plot);
        }

        public ObservableCollection<Series> Series
        {
            get { return _series; }
        }

        /// <summary>
        /// Title is only stored and never drawn, and no legend is built from LegendStyle, unlike
        /// the toolkit's Chart, which shows both.
        /// </summary>
        public object Title { get; set; }

        public Style LegendStyle { get; set; }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Media.Visual GetVisualChild(int index)
        {
            return _plot;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _plot.Measure(constraint);
            return _plot.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _plot.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
