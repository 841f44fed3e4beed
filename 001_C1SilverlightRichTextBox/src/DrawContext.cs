/*
 * Splits document text into styled and unstyled segments for drawing, using a list of range styles
 * copied at construction. Skip returns a new cursor further into the same shared list and leaves
 * the original unchanged. NextRangeStyle then returns the segment that begins at a given position.
 */
using System.Collections.Generic;
using System.Linq;
using C1.Silverlight;
using C1.Silverlight.RichTextBox.Documents;
namespace C1.Silverlight.RichTextBox
{
    internal class DrawContext
    {
        private List<C1RangeStyle> _styles;
        private int _index;

        public DrawContext(IEnumerable<C1RangeStyle> styles)
        {
            _styles = styles.ToList();
        }

        private DrawContext(List<C1RangeStyle> styles, int index)
        {
            _styles = styles;
            _index = index;
        }

        /// <summary>
        /// Only moves forward past styles that end before position, stopping at the first one that
        /// does not.
        /// </summary>
        public DrawContext Skip(C1TextPointer position)
        {
            var index = _index;
            while (index < _styles.Count && _styles[index].Range.End < position) index++;
            return new DrawContext(_styles, index);
        }

        /// <summary>
        /// Example: with one style over offsets 5 to 10, position 2 gives unstyled 2–5 and position
        /// 7 gives styled 7–10. Past every style, the range runs unstyled to the root's content
        /// end.
        /// </summary>
        public C1RangeStyle NextRangeStyle(C1TextPointer position)
        {
            for (var index = _index; index < _styles.Count; index++)
            {
                var style = _styles[index];
                if (position < style.Range.Start)
                {
                    return new C1RangeStyle(new C1TextRange(position, style.Range.Start));
                }
                else if (position < style.Range.End)
                {
                    return new C1RangeStyle(new C1TextRange(position, style.Range.End), style.Style);
                }
            }

            return new C1RangeStyle(new C1TextRange(position, position.Element.Root.ContentEnd));
        }
    }
}
