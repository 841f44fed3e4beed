using System;
using System.Collections.Generic;
using System.Linq;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A change of a document: what it did, the range it replaced and the range it made, how to
    /// undo and redo it at a position, and what to run once it is applied.
    /// </summary>
    public class C1TextChangedEventArgs : EventArgs
    {
        private readonly List<Action> _changed = new List<Action>();

        internal C1TextChangedEventArgs(TextChangedAction action, C1TextRange oldRange, C1TextRange newRange, Action<C1TextPointer> undo, Action<C1TextPointer> redo, Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>> pointerMap)
        {
            PointerMap = pointerMap;
            Action = action;
            OldRange = oldRange;
            NewRange = newRange;
            Undo = undo;
            Redo = redo;
            OldElements = ElementsIn(oldRange);
        }

        /// <summary>The style property changed, for a style change.</summary>
        public StyleProperty StyleProperty { get; internal set; }

        /// <summary>The range the change made.</summary>
        public C1TextRange Range
        {
            get { return NewRange; }
        }

        /// <summary>The elements the old range held whole, taken before the change.</summary>
        public List<C1TextElement> OldElements { get; private set; }

        /// <summary>The elements the new range holds whole, taken once the change is applied.</summary>
        public List<C1TextElement> NewElements { get; private set; }

        /// <summary>Where a position taken before the change stands after it.</summary>
        public C1TextPointer Fix(C1TextPointer position)
        {
            Func<C1TextPointer, bool, C1TextPointer> map;
            if (position == null || PointerMap == null || !PointerMap.TryGetValue(position.Element, out map))
            {
                return position;
            }
            return map(position, true);
        }

        internal void TakeNewElements()
        {
            NewElements = ElementsIn(NewRange);
        }

        /// <summary>The elements whose start and end both lie in the range.</summary>
        private static List<C1TextElement> ElementsIn(C1TextRange range)
        {
            int start = range.Start.Symbol;
            int end = range.End.Symbol;
            return range.Start.Element.Root.EnumerateSubtree()
                .Where(e => e.Parent != null
                    && start <= new C1TextPointer(e.Parent, e.Index).Symbol
                    && new C1TextPointer(e.Parent, e.Index + 1).Symbol <= end)
                .ToList();
        }

        public TextChangedAction Action { get; private set; }

        public C1TextRange OldRange { get; private set; }

        public C1TextRange NewRange { get; private set; }

        public Action<C1TextPointer> Undo { get; private set; }

        public Action<C1TextPointer> Redo { get; private set; }

        /// <summary>For each element changed, where a position in it moves (its second argument:
        /// whether the position keeps to the content after it).</summary>
        internal Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>> PointerMap { get; private set; }

        /// <summary>Runs the given action once the change is applied.</summary>
        public void OnChanged(Action changed)
        {
            _changed.Add(changed);
        }

        internal void RaiseChanged()
        {
            foreach (var changed in _changed)
            {
                changed();
            }
        }
    }
}
