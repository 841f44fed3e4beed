/*
 * Represents one horizontal piece of a layout line: a span of a text element, or a child view
 * placed inline. Horizontal position comes from summing the widths of the fragments before it in
 * the parent Line. Vertical position comes from the element's vertical alignment, measured against
 * the parent line's baseline, x-height and height. Font metrics for both come from TextHelper's
 * per-family ratios. Remove cuts a run fragment short at an offset, shrinking its widths and
 * moving its end position.
 */
using System.Linq;
using C1.Silverlight;
using C1.Silverlight.RichTextBox.Documents;
namespace C1.Silverlight.RichTextBox
{
    internal class LineFragment
    {
        public Line Parent;
        public AutoTextPosition StartPosition;
        public AutoTextPosition EndPosition;
        public TextElementView ChildView;
        /// <summary>
        /// Width can be smaller than TotalWidth, because Remove excludes whitespace just before the
        /// cut from Width. TotalWidth is what positions later fragments.
        /// </summary>
        public float Width;
        public float TotalWidth;
        public float Height;
        public bool IsVisible = true;
        public bool Whitespace;
        public bool Tab;
        public bool ForceBreak;

        public LineFragment() { }

        public LineFragment(TextElementView view)
            : this(view, view.DesiredSize)
        {
        }

        public LineFragment(TextElementView view, Sizef size)
            : this(view, size.Width, size.Height)
        {

        }

        /// <summary>
        /// Attaches the view to this fragment and spans the element's whole content, from
        /// ContentStart to ContentEnd. Width and TotalWidth both start at the given width.
        /// </summary>
        public LineFragment(TextElementView view, float width, float height)
        {
            view.Parent = this;
            StartPosition = new AutoTextPosition(view.Element.ContentStart);
            EndPosition = new AutoTextPosition(view.Element.ContentEnd);
            ChildView = view;
            TotalWidth = Width = width;
            Height = height;
        }

        public float Left { get { return Parent.Left + RelativeLeft; } }
        /// <summary>
        /// Sums TotalWidth over every fragment that precedes this one in the parent's list, so the
        /// cost grows with the fragment's index.
        /// </summary>
        public float RelativeLeft { get { return Parent.Fragments.TakeWhile(f => f != this).Sum(f => f.TotalWidth); } }

        /// <summary>
        /// For a run, the baseline sits at the family's baseline ratio times the height, e.g.
        /// height 20 in Arial (0.788) gives 15.76. Any other element puts its baseline at its
        /// bottom.
        /// </summary>
        public float Baseline { get { return Element is C1Run ? Height * TextHelper.GetFontFamilyInfo(Element.FontFamilyCode).Baseline : Height; } }
        public float XHeight { get { return (float)Element.FontSize * TextHelper.GetFontFamilyInfo(Element.FontFamilyCode).XHeight; } }
        public float RelativeTop
        {
            get
            {
                if (Element is C1Inline)
                {
                    switch (Element.VerticalAlignment)
                    {
                        // Aligns baselines: a parent baseline of 16 and a fragment baseline of 12
                        // put the fragment 4 below the line top.
                        case C1VerticalAlignment.Baseline: return Parent.Baseline - Baseline;
                        case C1VerticalAlignment.Bottom: return Parent.Height - Height;
                        case C1VerticalAlignment.Top: return 0;
                        case C1VerticalAlignment.Middle: return Parent.Baseline - Parent.XHeight / 2 - Height / 2;
                        // Equals the baseline offset lowered by the fragment's descent (Height −
                        // Baseline). With height 20, baseline 15.76 and parent baseline 16, the
                        // fragment goes to 4.48 instead of 0.24.
                        case C1VerticalAlignment.Sub: return Parent.Baseline + Height - 2 * Baseline;
                        case C1VerticalAlignment.Super: return Parent.Baseline - Baseline - Parent.XHeight;
                    }
                }
                else if (ChildView != null)
                {
                    // Non-inline children read the vertical alignment property directly and offset
                    // the child's final size within its container size. Other alignments fall
                    // through to 0.
                    switch (Element.GetValue<C1VerticalAlignment>(C1TextElement.VerticalAlignmentProperty))
                    {
                        case C1VerticalAlignment.Middle: return (ChildView.ContainerSize.Height - ChildView.FinalSize.Height) / 2;
                        case C1VerticalAlignment.Bottom: return ChildView.ContainerSize.Height - ChildView.FinalSize.Height;
                    }
                }
                return 0;
            }
        }
        public float Top { get { return Parent.Top + RelativeTop; } }

        /// <summary>
        /// Truncates the fragment so it ends at offset start, which lies within the fragment. Only
        /// runs adjust their widths; other elements just move EndPosition.
        /// </summary>
        public void Remove(int start)
        {
            var run = Element as C1Run;
            if (run != null)
            {
                // Subtract the width of the removed text.
                TotalWidth -= TextHelper.Measure(run, start, End);
                Width = TotalWidth;

                // Subtract up to one preceding space.
                var i = 0;
                // Counts consecutive whitespace characters going back from start, but never past
                // the fragment's own Start. Each one is removed from Width as one space of the
                // run's font. Example: text "ab  cd" with Start 0 and start 4 counts 2 spaces.
                while (i < start - Start)
                    if (char.IsWhiteSpace(run.Text, start - i - 1)) i++;
                    else break;

                if (i > 0)
                {
                    var font = TextHelper.PackFont(run.FontFamilyCode, run.FontWeightCode, run.FontStyleCode);
                    var fontSize = (float)run.FontSize;
                    Width -= i * TextHelper.Measure(' ', font, fontSize).Width;
                }
            }

            EndPosition = new AutoTextPosition(new C1TextPointer(Element, start));
        }

        /// <summary>
        /// Element and Start come from StartPosition, and End from EndPosition, which Remove may
        /// move.
        /// </summary>
        public C1TextElement Element { get { return StartPosition.Value.Element; } }
        public int Start { get { return StartPosition.Value.Offset; } }
        public int End { get { return EndPosition.Value.Offset; } }
    }
}
