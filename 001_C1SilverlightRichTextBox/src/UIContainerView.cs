/*
 * Lays out and draws the framework element held by an inline or block UI container. Draw moves
 * that element into a Grid on the view manager's persistent canvas and places it at the view's
 * origin. The Grid's layout updates feed the element's actual size back as the desired size. Both
 * width queries report that size.
 */
using System;
using C1.Silverlight.RichTextBox.Documents;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight.RichTextBox
{
    class UIContainerView : TextElementView
    {
        Grid _grid;
        public UIContainerView(ViewManager documentView, C1TextElement element)
            : base(documentView, element)
        {
            _grid = new Grid();
            this.AvailableSizeChanged += s => UpdateSize();
            this.ContainerSizeChanged += s => FinalSize = DesiredSize;
        }

        public void UpdateSize()
        {
            var child = GetChild();
            if (child == null)
                return;

            // A NaN size fails the comparison, so it becomes 0 just like an infinite one.
            float w = child.ActualWidth < double.PositiveInfinity ? (float)child.ActualWidth : 0;
            float h = child.ActualHeight < double.PositiveInfinity ? (float)(child.ActualHeight) : 0;

            DesiredSize = new Sizef(w, h);
        }

        public override void Draw(DrawContext styleOverride)
        {
            var child = GetChild();
            if (child == null)
                return;

            // Reparenting into a fresh Grid happens only when the current grid is not on the
            // canvas; later draws only make it visible and move it.
            if (!ViewManager.PersistentCanvas.Children.Contains(_grid))
            {
                // The child is detached first because a framework element can have only one
                // parent.
                child.RemoveFromParent();
                _grid = new Grid() { Children = { child } };
                ViewManager.PersistentCanvas.Children.Add(_grid);
                _grid.LayoutUpdated += (s, e) => UpdateSize();
            }

            _grid.Visibility = Visibility.Visible;
            Canvas.SetLeft(_grid, Origin.X);
            Canvas.SetTop(_grid, Origin.Y);
        }

        public override float MinimumWidth
        {
            get
            {
                return DesiredSize.Width;
            }
        }

        public override float PreferredWidth
        {
            get
            {
                return DesiredSize.Width;
            }
        }

        public override Documents.C1TextPointer GetPositionFromPoint(Point point)
        {
            // With origin X 10 and width 40, a point at X 25 gives ContentStart and one at X 30
            // gives ContentEnd.
            return point.X < Origin.X + FinalSize.Width / 2 ?
                       Element.ContentStart :
                       Element.ContentEnd;
        }

        FrameworkElement GetChild()
        {
            return Element switch
            {
                Documents.C1InlineUIContainer c1InlineUIContainer => (Element as Documents.C1InlineUIContainer).Child,
                Documents.C1BlockUIContainer c1BlockUIContainer => (Element as Documents.C1BlockUIContainer).Child,
                _ => null,
            };
        }
    }
}
