using System.Collections.Generic;
using System.Linq;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// The drawn element of each line, kept between redraws so an unchanged line is not drawn
    /// again. A draw pass marks the elements it uses; Clean hands back the others, which are no
    /// longer on screen: lines laid out again, scrolled away or invalidated.
    /// </summary>
    internal class LineCache
    {
        private readonly Dictionary<Line, UIElement> _elements = new Dictionary<Line, UIElement>();
        private readonly List<UIElement> _drawn = new List<UIElement>();
        private readonly HashSet<UIElement> _used = new HashSet<UIElement>();

        public void Cache(Line line, UIElement element)
        {
            _elements[line] = element;
            _used.Add(element);
            if (!_drawn.Contains(element))
            {
                _drawn.Add(element);
            }
        }

        public UIElement Lookup(Line line)
        {
            UIElement element;
            if (_elements.TryGetValue(line, out element))
            {
                _used.Add(element);
                return element;
            }
            return null;
        }

        /// <summary>Forgets the elements of the lines that meet the range, so they are drawn again.</summary>
        public void InvalidateDraw(C1TextRange range)
        {
            foreach (Line line in _elements.Keys.Where(l => l.Fragments.Count > 0 && new C1TextRange(l.Start, l.End).Intersects(range)).ToList())
            {
                _elements.Remove(line);
            }
        }

        public IEnumerable<UIElement> Clean()
        {
            List<UIElement> unused = _drawn.Where(e => !_used.Contains(e)).ToList();
            foreach (Line line in _elements.Where(p => !_used.Contains(p.Value)).Select(p => p.Key).ToList())
            {
                _elements.Remove(line);
            }
            _drawn.RemoveAll(e => !_used.Contains(e));
            _used.Clear();
            return unused;
        }
    }
}
