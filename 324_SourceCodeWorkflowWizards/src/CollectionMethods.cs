using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.ObjectModel;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards
{
    static class CollectionMethods
    {
        /// <summary>
        /// Moves a item index in a list.
        /// </summary>
        /// <param name="items">The list to modify.</param>
        /// <param name="oldIndex">The current index of the item.</param>
        /// <param name="newIndex">The target index of the item.</param>
        /// <returns>If the indexes could not be valid exceptions are thrown.</returns>
        public static void MoveItem(IList items, int oldIndex, int newIndex)
        {
            if (items == null)
                throw new ArgumentNullException("list");

            if (oldIndex < 0 || oldIndex > items.Count)
                throw new ArgumentOutOfRangeException("oldIndex");

            if (newIndex < 0 || newIndex > items.Count)
                throw new ArgumentOutOfRangeException("newIndex");

            object tmp = items[oldIndex];
            // With the Persitance Collections:
            // Removing and the reASetting of the index in the collection causes for the ID's to be re-generated each time.. 
            // This will cause an error if the current rule has any references to that item..
            // The below will prevent this.. but it will cause the SOLayout to have a nil reference till it has been closed..
            if (items is IPersistableList)
            {
                IPersistableList persistableList = items as IPersistableList;
                persistableList.Remove(tmp);
                persistableList.Insert(newIndex, tmp);
            }
            else
            {
                // newIndex is applied to the list after removal. For example, in [A,B,C] moving 0
                // to 1 gives [B,A,C].
                items.RemoveAt(oldIndex);
                items.Insert(newIndex, tmp);
            }
        }

        /// <summary>
        /// Moves the items up or down in the specified IList.  This code will compensate
        /// for performing the move on a range of items as opposed to just the first
        /// or last.
        /// </summary>
        /// <param name="items">IList that will be moved.</param>
        /// <param name="selectedItems">List of selected items.</param>
        /// <param name="direction">Direction of the move.</param>
        public static void MoveItems(IList items, IList selectedItems, MoveDirection direction)
        {
            int index;

            if (direction == MoveDirection.Up)
            {
                index = -1;
                // Up is processed in selection order from the front. For example, selecting A and
                // C in [A,B,C] leaves A at slot 0 and gives [A,C,B].
                for (int i = 0; i < selectedItems.Count; i++)
                {
                    index++;
                    object item = selectedItems[i];
                    // An item not found in the list gives -1, which is not above index, so it is
                    // skipped.
                    int currIndex = items.IndexOf(item);
                    if (currIndex > index)
                    {
                        MoveItem(items, currIndex, currIndex - 1);
                    }
                }
            }
            else
            {
                index = items.Count;
                // Down is processed in reverse selection order, so items nearer the bottom move
                // first and do not jump over each other. This assumes selectedItems are in list
                // order.
                for (int i = selectedItems.Count - 1; i > -1; i--)
                {
                    index--;
                    object item = selectedItems[i];
                    // An item not found in the list gives -1, which is below index, so MoveItem
                    // would be called with -1 and throw.
                    int currIndex = items.IndexOf(item);
                    if (currIndex < index)
                    {
                        MoveItem(items, currIndex, currIndex + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the items up or down in the specified ObservableCollection.  This code will compensate
        /// for performing the move on a range of items as opposed to just the first
        /// or last.
        /// </summary>
        /// <param name="items">ObservableCollection that will be moved.</param>
        /// <param name="selectedItems">List of selected items.</param>
        /// <param name="direction">Direction of the move.</param>
        public static void MoveItems<T>(ObservableCollection<T> items, IList selectedItems, MoveDirection direction)
        {
            int index;

            if (direction == MoveDirection.Up)
            {
                index = -1;
                for (int i = 0; i < selectedItems.Count; i++)
                {
                    index++;
                    T item = (T)selectedItems[i];
                    int currIndex = items.IndexOf(item);
                    if (currIndex > index)
                    {
                        items.Move(currIndex, currIndex - 1);
                    }
                }
            }
            else
            {
                index = items.Count;
                for (int i = selectedItems.Count - 1; i > -1; i--)
                {
                    index--;
                    T item = (T)selectedItems[i];
                    int currIndex = items.IndexOf(item);
                    if (currIndex < index)
                    {
                        items.Move(currIndex, currIndex + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the one-step move moveCount times; zero or a negative count does nothing.
        /// </summary>
        public static void MoveItems(IList items, IList selectedItems, MoveDirection direction, int moveCount)
        {
            for (int i = 0; i < moveCount; i++)
            {
                MoveItems(items, selectedItems, direction);
            }
        }

        public enum MoveDirection
        {
            Up,
            Down
        }
    }
}
