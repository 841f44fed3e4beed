using System;
using System.Collections.Generic;

namespace C1.Silverlight.RichTextBox.Documents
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
