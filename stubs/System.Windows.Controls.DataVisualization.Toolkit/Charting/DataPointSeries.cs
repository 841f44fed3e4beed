// Stand-in (see the project file): a series of data points, one per item of ItemsSource, laid out
// in the template's "PlotArea" panel (or a panel of its own when the template has none). A click
// on a point selects its item when selection is enabled.
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public abstract class DataPointSeries : Series
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataPointSeries), new PropertyMetadata(null, (d, e) => ((DataPointSeries)d).Refresh()));

        private object _selectedItem;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }
        public bool IsSelectionEnabled { get; set; }
        public Style DataPointStyle { get; set; }

        // The look the viewflow charts ask of a series: colour names of their resources and the
        // reveal animation's start and length in milliseconds, kept for the series' template.
        public string SliceColorName { get; set; }
        public string StrokeColorName { get; set; }
        public double AnimationStart { get; set; }
        public double AnimationLength { get; set; }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(_selectedItem, value))
                    return;
                var removed = _selectedItem == null ? new object[0] : new[] { _selectedItem };
                var added = value == null ? new object[0] : new[] { value };
                _selectedItem = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added));
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        protected Panel PlotArea { get; private set; }

        protected abstract DataPoint CreateDataPoint();

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PlotArea = GetTemplateChild("PlotArea") as Panel;
            Refresh();
        }

        /// <summary>Builds one data point per item, its values read through the value paths.</summary>
        public void Refresh()
        {
            if (PlotArea == null)
                return;
            PlotArea.Children.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                var point = CreateDataPoint();
                point.DataContext = item;
                point.DataContextItem = item;
                point.IndependentValue = Read(item, IndependentValuePath);
                point.DependentValue = Read(item, DependentValuePath);
                if (DataPointStyle != null)
                    point.Style = DataPointStyle;
                point.MouseLeftButtonUp += (sender, e) =>
                {
                    if (IsSelectionEnabled)
                        SelectedItem = ((DataPoint)sender).DataContextItem;
                };
                PlotArea.Children.Add(point);
            }
        }

        private static object Read(object item, string path)
        {
            if (string.IsNullOrEmpty(path) || item == null)
                return item;
            object value = item;
            foreach (var name in path.Split('.'))
            {
                var property = value == null ? null : value.GetType().GetProperty(name);
                value = property == null ? null : property.GetValue(value, null);
            }
            return value;
        }
    }
}
