/*
 * Every change to the list takes one of two paths, chosen by the owner's PreventCollectionChanged
 * flag. When the flag is set, the list is edited directly. When it is clear, the edit is handed to
 * the owner: ChangeChildren for inserts, and Remove for removals and clears. On the direct path
 * each child's Parent is set to the owner on insert and cleared on removal.
 */
using System.Collections.ObjectModel;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The children of an element. Adding or removing one is a change of the document, which its
    /// history can undo, unless the owner is making the change itself (PreventCollectionChanged).
    /// </summary>
    public class C1TextElementCollection : Collection<C1TextElement>
    {
        private readonly C1TextElement _owner;

        internal C1TextElementCollection(C1TextElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, C1TextElement item)
        {
            if (_owner.PreventCollectionChanged)
            {
                base.InsertItem(index, item);
                item.Parent = _owner;
                return;
            }

            // The two pointer callbacks are inverse steps: one removes the child at the pointer's
            // offset, and the other inserts this item there again through Children. The last
            // callback does the actual insert and sets Parent.
            _owner.ChangeChildren(
                TextChangedAction.Insert,
                new C1TextRange(new C1TextPointer(_owner, index)),
                new C1TextRange(new C1TextPointer(_owner, index), new C1TextPointer(_owner, index + 1)),
                p => p.Element.Remove(p.Offset, 1),
                p => p.Element.Children.Insert(p.Offset, item),
                () =>
                {
                    base.InsertItem(index, item);
                    item.Parent = _owner;
                });
        }

        protected override void RemoveItem(int index)
        {
            if (_owner.PreventCollectionChanged)
            {
                this[index].Parent = null;
                base.RemoveItem(index);
                return;
            }

            _owner.Remove(index, 1);
        }

        protected override void ClearItems()
        {
            if (_owner.PreventCollectionChanged)
            {
                foreach (var item in this)
                {
                    item.Parent = null;
                }
                base.ClearItems();
                return;
            }

            _owner.Remove(0, Count);
        }

        protected override void SetItem(int index, C1TextElement item)
        {
            // A replacement is a removal and then an insert at the same index, so each of the two
            // paths runs twice.
            RemoveItem(index);
            InsertItem(index, item);
        }
    }
}
