/*
 * Wraps a single content view in a box of margin, border and padding and keeps the two sizes in
 * step. Sizes handed down from the outer view (available and container) have the box subtracted
 * before they reach the content. Sizes reported by the content (desired and final) have the box
 * added before this view publishes them. Content sits in one Line whose relative offset is the
 * left and top box. Drawing adds a Border behind the content only when a background or border
 * brush is set. Hit testing and line queries go straight to the content.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;


using System.Windows.Controls;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// An element that is the parent of another element and adds a box model. This is, it has
    /// margin, border and padding.
    /// </summary>
    internal class BoxView : TextElementView
    {
        /// <summary>
        /// The wrapped view. Layout changes flow through the size-changed handlers, and queries are
        /// forwarded to it.
        /// </summary>
        TextElementView _content;
        /// <summary>
        /// Holds a single fragment around the content. Its RelativeLeft/RelativeTop shift the
        /// content past the left and top box, and its fragment width tracks FinalSize.
        /// </summary>
        Line line;
        Thickness _margin;
        Thickness _border;
        Thickness _padding;

        /// <summary>
        /// Specifies if the block should extend its actual size.
        /// </summary>
        /// <remarks>
        ///     For stuff like background color or paddings, we need to uniformize all lines
        ///     to have the same height: the container size.
        /// </remarks>
        public bool Expand { get; set; }

        /// <summary>
        /// The box fields start as zero thickness, so an all-zero style makes UpdateStyle skip its
        /// own updates. The explicit update calls after it cover that case. Handlers are attached
        /// first so later size changes keep propagating.
        /// </summary>
        public BoxView(TextElementView content) : base(content.ViewManager, content.Element)
        {
            line = new Line(this);
            line.Add(new LineFragment(content));
            _content = content;

            // By default FinalSize is stretched to at least the container size.
            Expand = true;

            this.AvailableSizeChanged += (s => UpdateAvailableSize());
            this.ContainerSizeChanged += (s => UpdateContainerSize());
            content.DesiredSizeChanged += (s => UpdateDesiredSize());
            content.FinalSizeChanged += (s => UpdateFinalSize());

            UpdateStyle();
            UpdateAvailableSize();
            UpdateDesiredSize();
            UpdateFinalSize();

            // Re-raises the content's TextChangedHandled as this view's own.
            content.TextChangedHandled += (s, e) => this.OnTextChangedHandled();
        }

        public TextElementView Content
        {
            get
            {
                return _content;
            }
        }

        /// <summary>
        /// The border rectangle is FinalSize minus the margins, clamped at zero. For example, width
        /// 200 with margins 10 and 5 gives 185, placed at Origin.X + 10. Border thickness is drawn
        /// inside that rectangle, and padding lies between it and the content.
        /// </summary>
        public override void Draw(DrawContext styleOverride)
        {
            Brush background = this.GetValue<Brush>(Block.BackgroundProperty);
            Brush borderBrush = this.GetValue<Brush>(Block.BorderBrushProperty);

            // With neither brush set, nothing is drawn, but the border thickness still takes space
            // through HorizontalBox and VerticalBox.
            if (background != null || borderBrush != null)
            {
                var border = new Border()
                {
                    BorderThickness = _border,
                    BorderBrush = borderBrush,
                    Background = background,
                    Width = Math.Max(0, FinalSize.Width - _margin.Left - _margin.Right),
                    Height = Math.Max(0, FinalSize.Height - _margin.Top - _margin.Bottom),
                };

                Canvas.SetLeft(border, Origin.X + _margin.Left);
                Canvas.SetTop(border, Origin.Y + _margin.Top);
                Canvas.SetZIndex(border, 10);
                this.ViewManager.Draw(line, border);
            }

            _content.Draw(styleOverride);
        }

        protected override void OnElementStyleChanged(C1TextElement source, StyleProperty prop)
        {
            // when only the box changes, there is no need to call FlowOnChange even if thats the
            // only change done, cause everything stays the same except for the box measures. But
            // we still need to ask for a Reupdate to reflect the new box.
            Sizef size = _content.AvailableSize;
            UpdateStyle();
            // If UpdateStyle changed the box, the content's available size already changed.
            // Otherwise, for a flow-affecting property, setting an empty size and then the old one
            // makes the content see its available size change.
            if (prop.FlowOnChange && size == _content.AvailableSize)
            {
                size = _content.AvailableSize;
                _content.AvailableSize = new Sizef();
                _content.AvailableSize = size;
            }
        }

        private void UpdateStyle()
        {
            Thickness margin = this.GetValue<Thickness>(Block.MarginProperty);
            Thickness border = this.GetValue<Thickness>(Block.BorderThicknessProperty);
            Thickness padding = this.GetValue<Thickness>(Block.PaddingProperty);

            if (_margin != margin || _border != border || _padding != padding)
            {
                // A margin from the style override may stay negative. Otherwise the margin, and
                // always the border and padding, are clamped to zero per side, so a Left of -4
                // becomes 0.
                _margin = StyleOverride.ContainsKey(Block.MarginProperty) ? margin : MakePositive(margin);
                _border = MakePositive(border);
                _padding = MakePositive(padding);
                line.RelativeLeft = (float)(_margin.Left + _border.Left + _padding.Left);
                line.RelativeTop = (float)(_margin.Top + _border.Top + _padding.Top);
                UpdateAvailableSize();
                UpdateDesiredSize();
                UpdateContainerSize();
            }
        }

        private void UpdateAvailableSize()
        {
            // Clamped at zero by SubstractBox, so a box wider than the space leaves the content
            // zero width.
            _content.AvailableSize = SubstractBox(this.AvailableSize);
        }

        private void UpdateContainerSize()
        {
            _content.ContainerSize = SubstractBox(this.ContainerSize);
            UpdateFinalSize();
        }

        private void UpdateDesiredSize()
        {
            this.DesiredSize = AddBox(_content.DesiredSize);
        }

        private void UpdateFinalSize()
        {
            Sizef size = AddBox(_content.FinalSize);
            if (Expand)
            {
                // With content 100x20, HorizontalBox 10, VerticalBox 6 and container 300x40, the
                // box gives 110x26 and Expand raises it to 300x40.
                this.FinalSize = new Sizef(Math.Max(size.Width, this.ContainerSize.Width), Math.Max(size.Height, this.ContainerSize.Height));
            }
            else
            {
                this.FinalSize = size;
            }
            // Keeps the fragment as wide as the whole box, not just the content.
            this.line.Fragments[0].Width = this.line.Fragments[0].TotalWidth = this.FinalSize.Width;
        }

        /// <summary>
        /// The box adds a fixed amount to the content's minimum and preferred widths.
        /// </summary>
        public override float MinimumWidth
        {
            get
            {
                return _content.MinimumWidth + HorizontalBox;
            }
        }

        public override float PreferredWidth
        {
            get
            {
                return _content.PreferredWidth + HorizontalBox;
            }
        }

        /// <summary>
        /// The point is passed through as given, without box offset.
        /// </summary>
        public override C1TextPointer GetPositionFromPoint(Point point)
        {
            return _content.GetPositionFromPoint(point);
        }

        public override Rect GetRectFromPosition(C1TextPointer position)
        {
            return _content.GetRectFromPosition(position);
        }

        /// <summary>
        /// Returns the content's lines, not the single wrapper line.
        /// </summary>
        public override List<Line> Lines
        {
            get
            {
                return _content.Lines;
            }
        }

        public override void ChildSizeChanged(C1TextElement child)
        {
            _content.ChildSizeChanged(child);
        }

        #region Helpers

        float HorizontalBox
        {
            get
            {
                // Margin 10/10, border 1/1 and padding 4/4 give 30.
                return (float)(_margin.Left + _border.Left + _padding.Left + _padding.Right + _border.Right + _margin.Right);
            }
        }

        float VerticalBox
        {
            get
            {
                return (float)(_margin.Top + _border.Top + _padding.Top + _padding.Bottom + _border.Bottom + _margin.Bottom);
            }
        }

        private Sizef SubstractBox(Sizef size)
        {
            // Available width 100 with a 30 box gives 70, and width 20 gives 0.
            return new Sizef(Math.Max(size.Width - HorizontalBox, 0), Math.Max(size.Height - VerticalBox, 0));
        }

        private Sizef AddBox(Sizef size)
        {
            return new Sizef(size.Width + HorizontalBox, size.Height + VerticalBox);
        }

        private static Thickness MakePositive(Thickness thickness)
        {
            return new Thickness(Math.Max(thickness.Left, 0), Math.Max(thickness.Top, 0), Math.Max(thickness.Right, 0), Math.Max(thickness.Bottom, 0));
        }

        #endregion
    }
}
