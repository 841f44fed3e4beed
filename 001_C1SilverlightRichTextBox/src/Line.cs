using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A line of a view: fragments side by side, placed in the view at RelativeLeft and
    /// RelativeTop, and linked to the lines before and after it so the caret can move between
    /// lines. The fragments share one baseline; the line is as tall as they need on it.
    /// </summary>
    internal class Line
    {
        private Line _previous;
        private Line _next;

        public Line(TextElementView view)
        {
            View = view;
            Fragments = new List<LineFragment>();
        }

        public TextElementView View { get; private set; }

        public List<LineFragment> Fragments { get; private set; }

        public float RelativeLeft { get; set; }

        public float RelativeTop { get; set; }

        public float Left
        {
            get { return (float)View.Origin.X + RelativeLeft; }
        }

        public float Top
        {
            get { return (float)View.Origin.Y + RelativeTop; }
        }

        /// <summary>Setting it links this line back as the other's next.</summary>
        public Line Previous
        {
            get { return _previous; }
            set
            {
                _previous = value;
                if (value != null)
                {
                    value._next = this;
                }
            }
        }

        /// <summary>Setting it links this line back as the other's previous.</summary>
        public Line Next
        {
            get { return _next; }
            set
            {
                _next = value;
                if (value != null)
                {
                    value._previous = this;
                }
            }
        }

        public C1TextPointer Start
        {
            get { return Fragments.Count == 0 ? View.Element.ContentStart : Fragments[0].StartPosition.Value; }
        }

        public C1TextPointer End
        {
            get { return Fragments.Count == 0 ? View.Element.ContentStart : Fragments[Fragments.Count - 1].EndPosition.Value; }
        }

        /// <summary>The width of the fragments, but for whitespace that ends the line.</summary>
        public float Width
        {
            get
            {
                return Fragments.Count == 0 ? 0 : Fragments.Take(Fragments.Count - 1).Sum(f => f.TotalWidth) + Fragments[Fragments.Count - 1].Width;
            }
        }

        public float TotalWidth
        {
            get { return Fragments.Sum(f => f.TotalWidth); }
        }

        /// <summary>The highest baseline of the fragments on it.</summary>
        public float Baseline
        {
            get { return Fragments.Count == 0 ? 0 : Fragments.Max(f => f.Baseline); }
        }

        public float XHeight
        {
            get { return Fragments.Count == 0 ? 0 : Fragments.Max(f => f.XHeight); }
        }

        /// <summary>Room for the tallest fragment and for the deepest part below the baseline.</summary>
        public float Height
        {
            get
            {
                if (Fragments.Count == 0)
                {
                    return 0;
                }
                return Math.Max(Fragments.Max(f => f.Height), Baseline + Fragments.Max(f => f.Height - f.Baseline));
            }
        }

        public void Add(LineFragment fragment)
        {
            fragment.Parent = this;
            Fragments.Add(fragment);
        }

        /// <summary>The fragment that holds a position, or the last one that starts before it.</summary>
        public LineFragment FindFragment(C1TextPointer position)
        {
            LineFragment found = null;
            foreach (LineFragment fragment in Fragments)
            {
                if (fragment.StartPosition.Value <= position)
                {
                    found = fragment;
                }
                if (position <= fragment.EndPosition.Value && found != null)
                {
                    break;
                }
            }
            return found ?? Fragments.FirstOrDefault();
        }

        /// <summary>
        /// Ends the line where it first fits the width of its view: after the last whitespace that
        /// leaves the text before it within the width, else after the last character that fits,
        /// keeping at least one piece so the text goes on. The fragments past the break are dropped;
        /// the text they held flows on the next line.
        /// </summary>
        public void Break()
        {
            float width = View.AvailableSize.Width - RelativeLeft;

            // After a whitespace: the break leaves the whitespace on this line.
            for (int i = Fragments.Count - 1; i >= 0; i--)
            {
                LineFragment fragment = Fragments[i];
                var run = fragment.Element as C1Run;
                if (run == null)
                {
                    continue;
                }
                float before = Fragments.Take(i).Sum(f => f.TotalWidth);
                for (int offset = fragment.End; offset > fragment.Start; offset--)
                {
                    if (!char.IsWhiteSpace(run.Text[offset - 1]))
                    {
                        continue;
                    }
                    int textEnd = offset;
                    while (textEnd > fragment.Start && char.IsWhiteSpace(run.Text[textEnd - 1]))
                    {
                        textEnd--;
                    }
                    if (i == 0 && textEnd == fragment.Start)
                    {
                        // Only whitespace before it: no text would stay on the line.
                        continue;
                    }
                    if (before + TextHelper.Measure(run, fragment.Start, textEnd) <= width)
                    {
                        CutAfter(i, offset);
                        return;
                    }
                }
            }

            // No whitespace fits: break after the last character that fits.
            float left = 0;
            for (int i = 0; i < Fragments.Count; i++)
            {
                LineFragment fragment = Fragments[i];
                if (left + fragment.Width > width)
                {
                    var run = fragment.Element as C1Run;
                    if (run != null)
                    {
                        int offset = fragment.Start;
                        while (offset < fragment.End && left + TextHelper.Measure(run, fragment.Start, offset + 1) <= width)
                        {
                            offset++;
                        }
                        if (offset == fragment.Start && i == 0)
                        {
                            offset++;
                        }
                        if (offset > fragment.Start)
                        {
                            CutAfter(i, offset);
                            return;
                        }
                    }
                    CutAfter(Math.Max(i - 1, 0), i == 0 ? fragment.End : Fragments[i - 1].End);
                    return;
                }
                left += fragment.TotalWidth;
            }
        }

        private void CutAfter(int index, int offset)
        {
            LineFragment fragment = Fragments[index];
            if (offset < fragment.End)
            {
                fragment.Remove(offset);
            }
            Fragments.RemoveRange(index + 1, Fragments.Count - index - 1);
        }

        /// <summary>The position nearest to a point's left: in the fragment under it, before or after the character its middle is nearest to.</summary>
        public C1TextPointer GetPositionFromPoint(Point point)
        {
            if (Fragments.Count == 0)
            {
                return Start;
            }
            double x = point.X - Left;
            LineFragment fragment = Fragments.LastOrDefault(f => f.RelativeLeft <= x) ?? Fragments[0];
            TextElementView childView = View.ViewManager.GetView(fragment.Element);
            if (childView != null && childView != View)
            {
                return childView.GetPositionFromPoint(point);
            }
            var run = fragment.Element as C1Run;
            if (run == null)
            {
                return x < fragment.RelativeLeft + fragment.TotalWidth / 2 ? fragment.StartPosition.Value : fragment.EndPosition.Value;
            }
            double left = fragment.RelativeLeft;
            for (int offset = fragment.Start; offset < fragment.End; offset++)
            {
                float charWidth = TextHelper.Measure(run, offset, offset + 1);
                if (x < left + charWidth / 2 || run.Text[offset] == '\n')
                {
                    return new C1TextPointer(run, offset);
                }
                left += charWidth;
            }
            return fragment.EndPosition.Value;
        }
    }
}
