#pragma warning disable 1591

namespace SourceCode.Workflow.WizardFramework.Controls
{
    using System;
    using System.Windows.Documents;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Input;

    /// <summary>
    /// Adorner that draws an attention icon at the top right of the adorned element, with a border
    /// image shown while the mouse is over the icon.
    /// </summary>
    internal class K2ErrorIcon : Adorner, IDisposable
    {
        #region Fields

        private ImageSource _icon;
        private ImageSource _iconBorder;
        private double _placementX;
        private bool _drawBorder;

        #endregion

        #region ctors

        public K2ErrorIcon(UIElement element)
            : base(element)
        {
            _icon = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.attention);
            _iconBorder = CommonMethods.CreateBitmapSourceFromBitmap(SourceCode.Workflow.WizardFramework.Resources.IconBorder);
        }

        #endregion

        #region Events
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.Cursor = Cursors.Hand;
            _drawBorder = true;
            Update();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.Cursor = Cursors.Arrow;
            _drawBorder = false;
            Update();
        }
        //
        // Summary:
        //     Participates in rendering operations that are directed by the layout system.
        //     When overridden in a derived class, returns a visual representation of the
        //     user interface specified by the System.Windows.Documents.Adorner instance
        //     and modified by any overrides.
        //
        // Parameters:
        //   drawingContext:
        //     The drawing instructions for a specific element.
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // The border is drawn first and is 6 pixels larger and offset by 3, so the 14 by 14
            // icon sits centred on top of it.
            if (_drawBorder)
                drawingContext.DrawImage(_iconBorder, new Rect(_placementX - 3, -7, 20, 20));

            drawingContext.DrawImage(_icon, new Rect(_placementX, -4, 14, 14));
        }

        #endregion

        #region internal methods

        //
        // Summary:
        //     Draws the error icon and positions it relative to the adorned element
        public void Show()
        {
            // The icon is placed 8 pixels in from the right edge; for an element 200 wide it is
            // drawn from x = 192, overhanging the edge by 6.
            if (this.AdornedElement is FrameworkElement)
                _placementX = (this.AdornedElement as FrameworkElement).ActualWidth - 8;

            this.Visibility = Visibility.Visible;
            Update();

        }

        //
        // Summary:
        //     Hide the icon
        public void Hide()
        {
            this.Visibility = Visibility.Hidden;
            Update();

        }
        #endregion

        #region Private methods

        private void Update()
        {
            // Only an adorner already added to an adorner layer has a layer to refresh; before
            // that the call does nothing.
            AdornerLayer layer = VisualTreeHelper.GetParent(this) as AdornerLayer;

            if (layer != null)
            {
                layer.Update(this.AdornedElement);
                this.InvalidateVisual();
            }
        }

        #endregion  
        #region IDisposable Members

        /// <summary>
        /// Only drops the image references; the adorner stays in its layer.
        /// </summary>
        public void Dispose()
        {
            if (_icon != null)
                _icon = null;
            if (_iconBorder != null)
                _iconBorder = null;
        }

        #endregion
    }
}

#pragma warning restore 1591
