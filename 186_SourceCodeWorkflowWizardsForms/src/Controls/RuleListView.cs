/*
 * A ListView that finds its realized ListViewItem containers by walking the visual tree. The first
 * time ListViewItems is read, it searches down from the control for the ScrollContentPresenter and
 * keeps it. After that, each read walks everything under the presenter and collects the items.
 * RefreshItems uses that list to invalidate each item's rendering.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    public class RuleListView : ListView
    {
        /// <summary>
        /// Cached once found and never reset, so later reads skip the search.
        /// </summary>
        private ScrollContentPresenter _presenter;
        /// <summary>
        /// Each read of ListViewItems clears and refills this same list, so a list returned earlier
        /// changes on the next read.
        /// </summary>
        private List<ListViewItem> _items;

        public RuleListView()
            : base()
        {
            _items = new List<ListViewItem>();
        }

        public void RefreshItems()
        {
            foreach (ListViewItem item in this.ListViewItems)
                item.InvalidateVisual();
        }

        public List<ListViewItem> ListViewItems
        {
            get
            {
                Stack<DependencyObject> stack = new Stack<DependencyObject>();

                if (_presenter == null)
                {
                    // When no presenter is found, for example before the template is applied, the
                    // result is empty and the search runs again on the next read.
                    stack.Push(this);

                    while (stack.Count > 0)
                    {
                        DependencyObject item = stack.Pop();

                        if (item is ScrollContentPresenter)
                        {
                            _presenter = item as ScrollContentPresenter;
                            break;
                        }
                        else
                        {
                            int cnt = VisualTreeHelper.GetChildrenCount(item);

                            for (int i = 0; i < cnt; i++)
                                stack.Push(VisualTreeHelper.GetChild(item, i));
                        }
                    }
                }

                if (this._presenter != null)
                {
                    // Clear the stack
                    stack.Clear();
                    stack.Push(_presenter);

                    this._items.Clear();

                    while (stack.Count > 0)
                    {
                        DependencyObject item = stack.Pop();

                        // The walk keeps descending below a ListViewItem, so nested ListViewItems
                        // are collected as well.
                        if (item is ListViewItem)
                            this._items.Add((item as ListViewItem));

                        int cnt = VisualTreeHelper.GetChildrenCount(item);

                        for (int i = 0; i < cnt; i++)
                            stack.Push(VisualTreeHelper.GetChild(item, i));
                    }
                }

                // Children are pushed in order and popped last first. Siblings A, B, C are
                // therefore collected as C, B, A, and reversing returns A, B, C.
                this._items.Reverse();

                return this._items;
            }
        }
    }
}
