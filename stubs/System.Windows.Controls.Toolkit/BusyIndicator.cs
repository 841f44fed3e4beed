// Stand-in (see the project file): shows its BusyContent over its content while IsBusy is set.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, (d, e) => ((BusyIndicator)d).Update()));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator), new PropertyMetadata(null, (d, e) => ((BusyIndicator)d).Update()));

        private readonly ContentPresenter _busy = new ContentPresenter { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        private void Update()
        {
            _busy.Content = BusyContent;
            // The busy content appears as soon as IsBusy turns true, without the toolkit's
            // DisplayAfter delay, which holds the busy display back for a short time first.
            _busy.Visibility = IsBusy ? Visibility.Visible : Visibility.Collapsed;
            if (VisualTreeHelper.GetParent(_busy) == null)
                AddVisualChild(_busy);
            InvalidateArrange();
        }

        protected override int VisualChildrenCount
        {
            get { return base.VisualChildrenCount + (VisualTreeHelper.GetParent(_busy) == this ? 1 : 0); }
        }

        protected override Visual GetVisualChild(int index)
        {
            return index < base.VisualChildrenCount ? base.GetVisualChild(index) : _busy;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _busy.Measure(constraint);
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var size = base.ArrangeOverride(arrangeBounds);
            _busy.Arrange(new Rect(arrangeBounds));
            return size;
        }
    }
}
