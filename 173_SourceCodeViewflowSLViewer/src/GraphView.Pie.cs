using System.Windows;
using System.Windows.Input;

namespace SourceCode.Viewflow.SLViewer
{
    public partial class GraphView
    {
        /// <summary>
        /// A click on a slice selects the slice's activity on the pie, which opens its details.
        /// </summary>
        private void VFPieSeries_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement slice = sender as FrameworkElement;
            if (slice != null)
                Pie.SelectedItem = slice.DataContext;
        }
    }
}
