/*
 * Header cell of K2Grid. A click asks the grid to sort by this column, and a drag on its resize
 * border reports the horizontal distance from the press point to the grid, live on each move and
 * finally on release. Its sort arrow reflects the definition's OrderType at construction; the
 * trailing blank heading has a null definition and never shows an arrow.
 */
#pragma warning disable 1591

namespace SourceCode.Workflow.WizardFramework.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class K2GridHeading : UserControl
    {
        #region Fields

        K2Grid _parent = null;
        K2GridColumnDefinition _definition = null;
        private Point _mouseMoveDown;
        private bool _isResizing = false;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// OrderType stores the next direction, so Descending, which is set after an ascending
        /// sort, shows the arrow unrotated, while Ascending flips it by 180 degrees.
        /// </summary>
        public K2GridHeading(K2Grid parent, K2GridColumnDefinition definition)
        {

            _parent = parent;
            _definition = definition;
            InitializeComponent();
            if (definition != null)
            {
                if (definition.OrderType == K2GridOrders.Ascending)
                {
                    Arrow.Visibility = Visibility.Visible;
                    Arrow.LayoutTransform = new RotateTransform(180);
                }
                else if (definition.OrderType == K2GridOrders.Descending)
                {
                    Arrow.Visibility = Visibility.Visible;
                    Arrow.LayoutTransform = null;
                }
            }
        }

        #endregion Constructors 

        #region Methods

        // Private Methods

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // SortColumn re-renders the grid, which replaces this heading with a newly built one.
            _parent.SortColumn(this);
            Arrow.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Capturing the mouse keeps moves and the release arriving here even after the pointer
        /// leaves the narrow border, and marking the press handled keeps it from also reaching the
        /// sort handler.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isResizing = true;
            this.ResizeBorder.CaptureMouse();
            // Positions are taken relative to the grid rather than to this heading, whose position
            // shifts as the column to its left widens.
            _mouseMoveDown = e.GetPosition((FrameworkElement)_parent);
            e.Handled = true;
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isResizing)
            {
                Point mouseCurrentPoint = e.GetPosition((FrameworkElement)_parent);
                _parent.UpdateColumnWidth(this, mouseCurrentPoint.X - _mouseMoveDown.X);
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isResizing)
            {
                Point mouseCurrentPoint = e.GetPosition((FrameworkElement)_parent);
                _parent.SetColumnWidth(this, mouseCurrentPoint.X - _mouseMoveDown.X);
            }
            _isResizing = false;
            this.ResizeBorder.ReleaseMouseCapture();
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_definition != null)
                Arrow.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The arrow stays visible on a column that has a sort order and hides on leave only while
        /// OrderType is None.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_definition != null && _definition.OrderType == K2GridOrders.None)
                Arrow.Visibility = Visibility.Hidden;
        }

        #endregion Methods 
    }

    /// <summary>
    /// Per-column sort state kept in K2GridColumnDefinition.OrderType.
    /// </summary>
    public enum K2GridOrders
    {
        None,
        Ascending,
        Descending
    }

}

#pragma warning restore 1591
