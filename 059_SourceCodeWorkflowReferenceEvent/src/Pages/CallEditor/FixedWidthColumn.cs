/*
 * Provides a GridView column whose Width is pinned to a FixedWidth value. The static constructor
 * attaches a coercion callback to the inherited Width property, so any width set on the column is
 * replaced by FixedWidth, and changing FixedWidth re-runs that coercion.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.ReferenceEvent.Pages.CallEditor
{
    public class FixedWidthColumn : GridViewColumn
    {
        /// <summary>
        /// Defaults to NaN, which for a GridViewColumn width means automatic sizing.
        /// </summary>
        public static readonly DependencyProperty FixedWidthProperty = DependencyProperty.Register("FixedWidth", typeof (double), typeof (FixedWidthColumn), new FrameworkPropertyMetadata(double.NaN, OnFixedWidthChanged));

        static FixedWidthColumn()
        {
            WidthProperty.OverrideMetadata(typeof(FixedWidthColumn), new FrameworkPropertyMetadata(null, OnCoerceWidth));
        }

        public double FixedWidth
        {
            get { return (double)GetValue(FixedWidthProperty); }
            set { SetValue(FixedWidthProperty, value); }
        }

        private static void OnFixedWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var column = o as FixedWidthColumn;
            if (column != null) column.CoerceValue(WidthProperty);
        }

        private static object OnCoerceWidth(DependencyObject o, object baseValue)
        {
            var column = o as FixedWidthColumn;
            if (column != null)
                return column.FixedWidth;

            return baseValue;
        }
    }
}
