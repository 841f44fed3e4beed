/*
 * Draws a green bracket beside an adorned element using one Polyline child that runs 4 units left
 * of x = 0, down by Height, and back. SetOffset shifts the bracket by adding a translation after
 * the layout transform WPF supplies, then asks the adorner layer to update so the shift shows. The
 * line has no points until Height is set.
 */
using System;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;

namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    public class GroupLineAdorner : Adorner
    {
        private Polyline _polygon;
        private Double _offsetX;
        private Double _offsetY;
        private Double _height;

        public GroupLineAdorner(UIElement element)
            : base(element)
        {
            this._polygon = new Polyline();

            this._polygon.SnapsToDevicePixels = true;
            this._polygon.Stroke = Brushes.Green;
            this._polygon.StrokeThickness = 2;
            this._polygon.FillRule = FillRule.Nonzero;
        }

        public void SetOffset(Double offsetX, Double offsetY)
        {
            this._offsetX = offsetX;
            this._offsetY = offsetY;

            // Parent is only an AdornerLayer once the adorner has been added to one. Before that,
            // the new offset takes effect at the next layout pass.
            AdornerLayer layer = this.Parent as AdornerLayer;
            if (layer != null)
                layer.Update();
        }

        /// <summary>
        /// VisualChildrenCount is 1, so the polyline is returned for the only index WPF asks for.
        /// </summary>
        protected override Visual GetVisualChild(Int32 index)
        {
            return this._polygon;
        }

        /// <summary>
        /// The offset comes after the transform computed by the base class, so it moves the bracket
        /// within the layer's coordinates.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();

            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(this._offsetX, this._offsetY));

            return result;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            this._polygon.Measure(constraint);

            return this._polygon.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this._polygon.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Int32 VisualChildrenCount
        {
            get { return 1; }
        }

        public Double Height
        {
            get { return this._height; }
            set
            {
                this._height = value;
                // Rebuilds the points on every set. For example, Height 30 gives (0,0), (-4,0),
                // (-4,30), (0,30), an open bracket against the element's left edge.
                this._polygon.Points.Clear();
                this._polygon.Points.Add(new System.Windows.Point(0, 0));
                this._polygon.Points.Add(new System.Windows.Point(-4, 0));
                this._polygon.Points.Add(new System.Windows.Point(-4, this._height));
                this._polygon.Points.Add(new System.Windows.Point(0, this._height));
            }
        }
    }
}
