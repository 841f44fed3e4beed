using System;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Represents styles changing which are overriden using separate storage.
    /// Useful only for small sets of ranges.
    /// </summary>
    internal class SeparateRangeStyleOverride : IStyleOverride
    {
        /// <summary>
        /// Gets or sets style overriden by this IStyleOverride.
        /// </summary>
        public C1TextElementStyle Style { get; set; }

        /// <summary> 
        /// [start; end). 
        /// Ranges sorted by start.
        /// Intersecting ranges are allowed while they are not located exactly one after another.
        /// </summary>
        private List<AutoTextRange> _errors = new List<AutoTextRange>();

        public SeparateRangeStyleOverride(C1TextElementStyle style)
        {
            Style = style;
        }

        #region IStyleOverride Members

        /// <summary>
        /// Called by DrawContext when it needs to get styles in specified range.
        /// </summary>
        /// <param name="range">Selected range (without delimiters).</param>
        public IEnumerable<C1RangeStyle> GetStyles(C1TextRange range)
        {
            int start, end;
            GetErrorsRange(range, out start, out end);

            for (int i = start; i < end; i++)
            {
                yield return new C1RangeStyle( _errors[i].Value, Style);
            }
        }
        #endregion

        /// <summary>
        /// Adds range.
        /// </summary>
        public void Add(C1TextRange range)
        {
            // Find returns the last stored range whose start is at or before range.Start, or -1
            // when every range starts later, so inserting at index + 1 keeps the list sorted by
            // start; -1 becomes insertion at the front.
            int index = Find(range.Start);
            // Math.Min keeps the insertion index within Count; an existing range with the same
            // start stays ahead of the new one.
            _errors.Insert(Math.Min(index + 1, _errors.Count), new AutoTextRange(range));
            OnStylesChanged(range);
        }

        /// <summary>
        /// Removes range.
        /// </summary>
        public void Remove(C1TextRange range)
        {
            int start;
            int end;
            GetErrorsRange(range, out start, out end);
            if (end > start)
            {
                // The change range covers from the first removed range's start to the last removed
                // range's end, so listeners repaint everything the removal affects.
                var changeRange = new C1TextRange(_errors[start].Value.Start, _errors[end-1].Value.End);
                _errors.RemoveRange(start, end-start);
                OnStylesChanged(changeRange);
            }
        }
        
        /// <summary>
        /// Retrieves range of errors which are in the specified range.
        /// </summary>
        /// <param name="range">Range.</param>
        /// <param name="start">Index of first intersecting error.</param>
        /// <param name="end">Index of the first not intersecting error.</param>
        public void GetErrorsRange(C1TextRange range, out int start, out int end)
        {
            // Both ends are resolved with the same search, so start and end are indices of ranges
            // starting at or before each boundary of the queried range.
            start = Find(range.Start);
            end = Find(range.End);
            // A negative end means every stored range starts after range.End, so nothing can
            // intersect and an empty span at 0 is returned.
            if (end < 0)
            {
                // range is before the first error.
                start = end = 0;
                return;
            }
            if (start < 0)
            {
                // range is within first error. Make start = 0.
                start = 0;
            }
            else if (start < _errors.Count && !range.Intersects(_errors[start].Value))
            {
                // start is not intersecting selection.
                start = start + 1;
            }

            // end becomes exclusive and is clamped to Count and to no less than start, so callers
            // iterate from start to end and get nothing when end equals start.
            end = Math.Max(Math.Min(end + 1, _errors.Count), start);
        }

        /// <summary>
        /// Find index of the last range with start smaller or equal than given position.
        /// </summary>
        /// <param name="pos">Position.</param>
        public int Find(C1TextPointer pos)
        {
            // This search depends on _errors staying sorted by start, which Add preserves.
            return Algorithms.FindValue(_errors, r => r.Value.Start, r=> r.Value.End, pos);
        }

        /// <summary>
        /// If there is style overriding this css style at specified position, return it.
        /// </summary>
        public C1TextRange FindContaining(C1TextPointer position)
        {
            var index = Find(position);
            // A negative index means the position is before the first range; otherwise the nearest
            // range starting at or before the position must still contain it.
            if (index < 0 || index >= _errors.Count || !_errors[index].Value.Intersects(new C1TextRange(position)))
            {
                return null;
            }
            return _errors[index].Value;
        }

        /// <summary>
        /// Clears all stored ranges.
        /// </summary>
        public void Clear()
        {
            // StylesChanged is not raised here, so listeners get no notice that the ranges were
            // cleared.
            _errors.Clear();
        }

        public event EventHandler<StyleOverrideChangeEventArgs> StylesChanged;
        private void OnStylesChanged(C1TextRange range)
        {
            if (StylesChanged != null)
            {
                StylesChanged(this, new StyleOverrideChangeEventArgs(range));
            }
        }
    }
}
