/*
 * Category axis that picks horizontal or vertical label styling from application resources
 * according to whether its labels fit. On load a depth-first walk of the axis's visual tree counts
 * AxisLabel elements and keeps the last one found, whose parent panel becomes the labels host.
 * Only once that host is set do load and size changes measure each label and swap AxisLabelStyle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.DataVisualization;
using System.Windows.Threading;


namespace SourceCode.Viewflow.Controls
{
    public class VFCategoryAxis : CategoryAxis
    {
        AxisLabel lastLable = null;
        /// <summary>
        /// Incremented for each AxisLabel met by FindNameLabelHost and not reset, and it sets the
        /// per-label spacing in ResizeLables.
        /// </summary>
        int lableCounter = 0;
        Panel LabelsHost;

        public VFCategoryAxis()
            : base()
        {
            // Starts horizontal so labels are styled before the first fit check runs.
            this.AxisLabelStyle = (Style)Application.Current.Resources["AxisLabelHorizontal"];
         
            this.Loaded += new RoutedEventHandler(VFCategoryAxis_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(VFCategoryAxis_SizeChanged);
        }

        void VFCategoryAxis_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeLables();
        }

        void VFCategoryAxis_Loaded(object sender, RoutedEventArgs e)
        {
            FindNameLabelHost(this);

            if (lastLable != null)
            {
                // All labels are taken to share the last label's parent panel; if no label was
                // found the host stays null and ResizeLables does nothing.
                LabelsHost = VisualTreeHelper.GetParent(lastLable) as Panel;
                ResizeLables();
                this.InvalidateMeasure();
            }
        }

        private void ResizeLables()
        {
            if (LabelsHost != null)
            {
                LayoutTransformer transformer = new LayoutTransformer();
                TextBlock block = new TextBlock();
                // Integer division halves the label count before dividing: a host 400 wide with 8
                // counted labels gives 400 / 4 = 100 per label. With a count of 1, 1 / 2 is 0, the
                // spacing becomes infinite and no label counts as too long.
                double formerLabelSpacing = LabelsHost.ActualWidth / (lableCounter / 2);
                bool useVerticalTemplate = false;

                foreach (UIElement label in LabelsHost.Children)
                {
                    if (label.GetType() == typeof(AxisLabel))
                    {
                        // Expects each label's first visual child to be a LayoutTransformer whose
                        // content is a TextBlock.
                        block = (VisualTreeHelper.GetChild(label, 0) as LayoutTransformer).Content as TextBlock;
                        Size oldSize = new Size();
                        // Measuring against infinite space yields the label's natural single-line
                        // width; a width of 130 against a spacing of 100 forces vertical labels.
                        block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        oldSize = block.DesiredSize;

                        if (formerLabelSpacing < oldSize.Width)
                        {
                            // Label too long: switch to vertical labelling template and exit
                            useVerticalTemplate = true;
                            break;
                        }

                        if (block.ActualWidth < formerLabelSpacing)
                        {
                            // Label short enough: increase MaxWidth (fill the floor space)
                            block.MaxWidth = formerLabelSpacing;
                        }
                    }
                }

                if (useVerticalTemplate)
                {
                    // Switch to vertical labels
                    this.AxisLabelStyle = (Style)Application.Current.Resources["AxisLabelVertical"];
                }
                else
                {
                    this.AxisLabelStyle = (Style)Application.Current.Resources["AxisLabelHorizontal"];
                }
                // Runs layout now so the newly chosen style takes effect in this pass.
                this.UpdateLayout();
            }

        }

        /// <summary>
        /// Recurses into every child, AxisLabels included, so lastLable ends up as the last label
        /// in depth-first order.
        /// </summary>
        private void FindNameLabelHost(UIElement parent)
        {
            int visibleChildren = VisualTreeHelper.GetChildrenCount(parent);

            if (visibleChildren > 0)
            {
                for (int i = 0; i < visibleChildren; i++)
                {
                    UIElement child = VisualTreeHelper.GetChild(parent, i) as UIElement;
                    if (child.GetType() == typeof(AxisLabel))
                    {
                        lastLable = child as AxisLabel;
                        lableCounter++;
                    }

                    FindNameLabelHost(child);
                }
            }
        }


    }
}
