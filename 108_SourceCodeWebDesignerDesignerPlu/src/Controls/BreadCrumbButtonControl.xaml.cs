/*
 * A breadcrumb item that shows a heading and, as chosen by showArrowButton, either an arrow button
 * or a plain arrow path.
 */
using System.Windows.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class BreadCrumbButtonControl : UserControl
    {
        /// <summary>
        /// A free-form string kept with the item and never displayed; it starts empty rather than
        /// null.
        /// </summary>
        private string _data = string.Empty;

        public BreadCrumbButtonControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parameterless constructor leaves the visibility set in the markup.
        /// </summary>
        public BreadCrumbButtonControl(bool showArrow)
        {
            InitializeComponent();
            showArrowButton(showArrow);
        }

        public string Text
        {
            get { return lblHeading.Text; }
            set { lblHeading.Text = value; }
        }

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public void showArrowButton(bool showArrow)
        {
            if (showArrow)
            {
                arrowButtonPathBorder.Visibility = System.Windows.Visibility.Visible;
                arrowButtonPathContent.Visibility = System.Windows.Visibility.Visible;

                arrowPath.Visibility = System.Windows.Visibility.Collapsed;
                // Each branch sets only one grid column width, so the other column keeps its width
                // from the markup or from an earlier call. With the arrow button shown, column 0
                // shrinks to zero; without it, column 1 is fixed at 15.
                arrowButtonGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(0);
            }
            else
            {
                arrowButtonPathBorder.Visibility = System.Windows.Visibility.Collapsed;
                arrowButtonPathContent.Visibility = System.Windows.Visibility.Collapsed;
                arrowPath.Visibility = System.Windows.Visibility.Visible;
                arrowButtonGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(15);

            }
        }
    }
}
