using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// The view of one element of the document. Its sizes pass both ways: a container gives it the
    /// width to flow into (AvailableSize) and the room it gets (ContainerSize); it answers with the
    /// room it needs (DesiredSize) and the room it takes (FinalSize). It sits in a fragment of its
    /// container's line (Parent), which places it (Origin). Its style is the element's, under the
    /// values its container sets on the view alone (StyleOverride).
    /// </summary>
    internal abstract class TextElementView
    {
        private Sizef _availableSize;
        private Sizef _containerSize;
        private Sizef _desiredSize;
        private Sizef _finalSize;
        private static readonly List<Line> NoLines = new List<Line>();

        protected TextElementView(ViewManager viewManager, C1TextElement element)
        {
            ViewManager = viewManager;
            Element = element;
            StyleOverride = new Dictionary<StyleProperty, object>();
        }

        public event Action<TextElementView> AvailableSizeChanged;
        public event Action<TextElementView> ContainerSizeChanged;
        public event Action<TextElementView> DesiredSizeChanged;
        public event Action<TextElementView> FinalSizeChanged;

        /// <summary>Raised once the view has taken in a change of its element's text.</summary>
        public event EventHandler TextChangedHandled;

        public ViewManager ViewManager { get; private set; }

        public C1TextElement Element { get; private set; }

        /// <summary>The fragment of the container's line this view sits in.</summary>
        public LineFragment Parent { get; set; }

        public Dictionary<StyleProperty, object> StyleOverride { get; private set; }

        /// <summary>Where the view is drawn, in the coordinates of the document.</summary>
        public Point Origin
        {
            get { return Parent == null || Parent.Parent == null ? new Point() : new Point(Parent.Left, Parent.Top); }
        }

        public Sizef AvailableSize
        {
            get { return _availableSize; }
            set
            {
                if (_availableSize != value)
                {
                    _availableSize = value;
                    Raise(AvailableSizeChanged);
                }
            }
        }

        public Sizef ContainerSize
        {
            get { return _containerSize; }
            set
            {
                if (_containerSize != value)
                {
                    _containerSize = value;
                    Raise(ContainerSizeChanged);
                }
            }
        }

        /// <summary>
        /// The room the view needs. A change is told to the view of the line the view sits in,
        /// unless that is the box around this same element, which listens itself.
        /// </summary>
        public Sizef DesiredSize
        {
            get { return _desiredSize; }
            set
            {
                if (_desiredSize != value)
                {
                    _desiredSize = value;
                    Raise(DesiredSizeChanged);
                    if (Parent != null && Parent.Parent != null && Parent.Parent.View.Element != Element)
                    {
                        Parent.Parent.View.ChildSizeChanged(Element);
                    }
                }
            }
        }

        public Sizef FinalSize
        {
            get { return _finalSize; }
            set
            {
                if (_finalSize != value)
                {
                    _finalSize = value;
                    Raise(FinalSizeChanged);
                }
            }
        }

        public virtual List<Line> Lines
        {
            get { return NoLines; }
        }

        /// <summary>The widest piece that can't be broken: the least width the view can take.</summary>
        public virtual float MinimumWidth
        {
            get
            {
                float width = 0;
                foreach (LineFragment fragment in Lines.SelectMany(l => l.Fragments))
                {
                    TextElementView childView = ViewManager.GetView(fragment.Element);
                    width = Math.Max(width, childView != null && childView != this ? childView.MinimumWidth : fragment.Width);
                }
                return width;
            }
        }

        /// <summary>The width the view takes when nothing is wrapped.</summary>
        public virtual float PreferredWidth
        {
            get { return DesiredSize.Width; }
        }

        public abstract void Draw(DrawContext context);

        public virtual void ChildSizeChanged(C1TextElement child)
        {
        }

        /// <summary>The style value of the view: its own override, else the element's.</summary>
        public T GetValue<T>(StyleProperty property)
        {
            object value;
            return StyleOverride.TryGetValue(property, out value) ? (T)value : Element.GetValue<T>(property);
        }

        public void SetValue<T>(StyleProperty property, T value)
        {
            StyleOverride[property] = value;
            OnElementStyleChanged(Element, property);
        }

        public void ClearValue(StyleProperty property)
        {
            if (StyleOverride.Remove(property))
            {
                OnElementStyleChanged(Element, property);
            }
        }

        protected virtual void OnElementStyleChanged(C1TextElement source, StyleProperty prop)
        {
        }

        protected void OnTextChangedHandled()
        {
            if (TextChangedHandled != null)
            {
                TextChangedHandled(this, EventArgs.Empty);
            }
        }

        /// <summary>The position nearest to a point: in the line at the point's height, the first or last line above or below them all.</summary>
        public virtual C1TextPointer GetPositionFromPoint(Point point)
        {
            Line line = FindLine(point.Y);
            return line == null ? Element.ContentStart : line.GetPositionFromPoint(point);
        }

        public C1TextElement GetElementFromPoint(Point point)
        {
            return GetPositionFromPoint(point).Element;
        }

        /// <summary>The rectangle of the caret at a position: the height of its fragment, at the left of the character after it.</summary>
        public virtual Rect GetRectFromPosition(C1TextPointer position)
        {
            List<Line> lines = GetLines(position);
            Line line = lines.LastOrDefault();
            if (line == null)
            {
                return new Rect(Origin, new Size(0, 0));
            }
            LineFragment fragment = line.FindFragment(position);
            if (fragment == null)
            {
                return new Rect(line.Left, line.Top, 0, line.Height);
            }
            TextElementView childView = ViewManager.GetView(fragment.Element);
            float left = fragment.Left;
            var run = fragment.Element as C1Run;
            if (run != null && position.Element == run)
            {
                left += TextHelper.Measure(run, fragment.Start, Math.Min(Math.Max(position.Offset, fragment.Start), fragment.End));
            }
            else if (childView != null && position >= fragment.EndPosition.Value)
            {
                left += fragment.TotalWidth;
            }
            return new Rect(left, fragment.Top, 0, fragment.Height);
        }

        /// <summary>
        /// The lines that hold a position, from this view's line down to the innermost: each next one
        /// is a line of the view of the element the position is in, inside the line before.
        /// </summary>
        public List<Line> GetLines(C1TextPointer position)
        {
            var result = new List<Line>();
            TextElementView view = this;
            while (view != null && view.Lines.Count > 0)
            {
                int index = Algorithms.FindValue(view.Lines, l => l.Start, l => l.End, position);
                Line line = view.Lines[Math.Max(0, Math.Min(index, view.Lines.Count - 1))];
                result.Add(line);
                LineFragment fragment = line.FindFragment(position);
                TextElementView childView = fragment == null ? null : ViewManager.GetView(fragment.Element);
                view = childView == view || fragment == null || fragment.Element.IsLeaf ? null : childView;
            }
            return result;
        }

        /// <summary>The room lines take: the widest, and the bottom of the last.</summary>
        protected static Sizef LinesSize(List<Line> lines)
        {
            if (lines == null || lines.Count == 0)
            {
                return new Sizef();
            }
            Line last = lines[lines.Count - 1];
            return new Sizef(lines.Max(l => l.RelativeLeft + l.Width), last.RelativeTop + last.Height);
        }

        private Line FindLine(double y)
        {
            if (Lines.Count == 0)
            {
                return null;
            }
            int index = Algorithms.FindValue(Lines, l => (double)l.Top, l => (double)(l.Top + l.Height), y);
            return Lines[Math.Max(0, Math.Min(index, Lines.Count - 1))];
        }

        private void Raise(Action<TextElementView> handler)
        {
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
