/*
 * Keeps bundle items in a linked list ordered by ascending integer key, inserting each new item at
 * its sorted position.
 */
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.SDK
{
    public class Sorter : LinkedList<KeyValuePair<int, BundleItem>>
    {
        public void InsertSorted(KeyValuePair<int, BundleItem> newItem)
        {
            LinkedListNode<KeyValuePair<int, BundleItem>> newNode = new LinkedListNode<KeyValuePair<int, BundleItem>>(newItem);
            if (Count == 0) AddFirst(newNode); else
            {
                // Walks back from the end and inserts after the first node whose key is not
                // larger, so equal keys stay in the order they were inserted. For example, with
                // keys 1, 3 and 5, a new 3 goes after the existing 3, while a new 0 finds no such
                // node and goes first.
                LinkedListNode<KeyValuePair<int, BundleItem>> node = Last;
                bool inserted = false;
                while (node != null && !inserted)
                {
                    if (CompareTo(node, newNode) <= 0)
                    {
                        AddAfter(node, newNode);
                        inserted = true;
                    }
                    else node = node.Previous;
                }
                if (!inserted) AddFirst(newNode);
            }
        }

        private int CompareTo(LinkedListNode<KeyValuePair<int, BundleItem>> a, LinkedListNode<KeyValuePair<int, BundleItem>> b)
        {
            return a.Value.Key.CompareTo(b.Value.Key);
        }
    }
}
