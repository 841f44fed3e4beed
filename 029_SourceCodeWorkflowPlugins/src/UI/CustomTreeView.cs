/*
 * A tree view that writes the path to the selected or expanded item into the object browser
 * service's SelectedPath. It also disposes items as they leave it and passes double clicks on the
 * selected item to its parent tree. The service comes from the parent tree's service provider the
 * first time it is read, unless it was set directly. Selection and expansion rebuild the path the
 * same way: clear it, add an entry named by the plugin's full type name, then append the
 * root-to-item chain from GetSelectedPath. Both are skipped while
 * ObjectBrowserTreeView.BusyApplyingTemplate is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Plugins.UI
{
    public class CustomTreeView : TreeView, IDisposable
    {
        /// <summary>
        /// Makes WPF look up the default style keyed by CustomTreeView rather than the one for
        /// TreeView.
        /// </summary>
        static CustomTreeView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomTreeView), new FrameworkPropertyMetadata(typeof(CustomTreeView)));
        }

        public CustomTreeView()
        {

        }

        /// <summary>
        /// Cached service; the getter fills it from ParentTree when it is still null.
        /// </summary>
        private IObjectBrowserService _objectBrowserService;
        private ObjectBrowserTreeView _parentTree;
        /// <summary>
        /// Set by the finalizer or Dispose, so Dispose does its work at most once.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Items that implement IDisposable are disposed as they leave the collection, before the
        /// base class handles the change; a Reset is handled only when it supplies OldItems.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (object o in e.OldItems)
                    {
                        if (o is IDisposable)
                        {
                            (o as IDisposable).Dispose();
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset && e.OldItems != null)
            {
                foreach (object o in e.OldItems)
                {
                    if (o is IDisposable)
                    {
                        (o as IDisposable).Dispose();
                    }
                }
            }
            base.OnItemsChanged(e);
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            // While a template is being applied, selection changes leave the stored path
            // untouched.
            if (ObjectBrowserTreeView.BusyApplyingTemplate) { return; }
            if (ObjectBrowserService != null && ParentTree != null && ParentTree.SelectedTab != null && SelectedItem != null)
            {
                ObjectBrowserService.SelectedPath.Clear();
                // SelectedPath ends up as the plugin entry followed by the chain from the root;
                // for example, selecting Orders under Sales gives [plugin type name, Sales,
                // Orders].
                ObjectBrowserService.SelectedPath.Add(new TreeItemState((SelectedItem as ObjectBrowserTreeViewItem).ObjectBrowserItem.ObjectBrowserPlugin.GetType().FullName, false));
                ObjectBrowserService.SelectedPath.AddRange(GetSelectedPath(SelectedItem as ObjectBrowserTreeViewItem));
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (SelectedItem is ObjectBrowserTreeViewItem && ParentTree != null)
            {
                ObjectBrowserTreeViewItem selectedItem = (ObjectBrowserTreeViewItem)SelectedItem;
                // The click position in tree coordinates, compared below with the selected item's
                // bounds.
                Point pointTree = e.GetPosition(this);
                // The selected item's offset from the tree's top-left corner, in tree coordinates,
                // so it compares with the click position at any display scaling.
                Point relativePoint = selectedItem.TranslatePoint(new Point(0, 0), this);
                Rect rect = new Rect(relativePoint.X, relativePoint.Y, selectedItem.ActualWidth, selectedItem.ActualHeight);
                // A double click reaches ParentTree only when the pointer lies inside the selected
                // item's rectangle; clicks on empty tree space are passed only to the base
                // handler.
                if (rect.Contains(pointTree.X, pointTree.Y))
                {
                    ParentTree.OnDoubleClick((ObjectBrowserTreeViewItem)SelectedItem);
                }
            }
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Records the same path as a selection change, but for the item just expanded, so
        /// SelectedPath follows whichever node was last selected or expanded.
        /// </summary>
        protected internal void ItemExpanded(ObjectBrowserTreeViewItem item)
        {
            if (ObjectBrowserTreeView.BusyApplyingTemplate) { return; }
            if (ObjectBrowserService != null && ParentTree != null && item != null && ParentTree.SelectedTab != null)
            {
                ObjectBrowserService.SelectedPath.Clear();
                ObjectBrowserService.SelectedPath.Add(new TreeItemState(item.ObjectBrowserItem.ObjectBrowserPlugin.GetType().FullName, false));
                ObjectBrowserService.SelectedPath.AddRange(GetSelectedPath(item));
            }
        }

        /// <summary>
        /// Collapsing leaves SelectedPath as it is.
        /// </summary>
        protected internal void ItemCollapsed(ObjectBrowserTreeViewItem item)
        {
        }

        /// <summary>
        /// Climbs the logical Parent chain from the item until Parent is null, adding an entry for
        /// each ObjectBrowserTreeViewItem and skipping other elements such as the tree itself. The
        /// list is then reversed so the root comes first: for C under B under A, the list gathers
        /// [C, B, A] and is returned as [A, B, C]. A null item gives null, not an empty list.
        /// </summary>
        public List<TreeItemState> GetSelectedPath(ObjectBrowserTreeViewItem item)
        {
            if (item != null)
            {
                List<TreeItemState> states = new List<TreeItemState>();
                states.Add(new TreeItemState(item.Text, item.IsExpanded, item.IsSelected));
                FrameworkElement parent = item;
                while (parent != null)
                {
                    parent = parent.Parent as FrameworkElement;
                    if (parent is ObjectBrowserTreeViewItem)
                    {
                        ObjectBrowserTreeViewItem parentItem = (ObjectBrowserTreeViewItem)parent;
                        states.Add(new TreeItemState(parentItem.Text, parentItem.IsExpanded, parentItem.IsSelected));
                    }
                }
                states.Reverse();
                return states;
            }
            return null;
        }

        public IObjectBrowserService ObjectBrowserService
        {
            get
            {
                // If the provider gives no service, the field stays null and the lookup runs again
                // on the next read.
                if (_objectBrowserService == null && ParentTree != null && ParentTree.ServiceProvider != null)
                {
                    _objectBrowserService = ParentTree.ServiceProvider.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService;
                }
                return _objectBrowserService;
            }
            internal set
            {
                _objectBrowserService = value;
            }
        }

        public ObjectBrowserTreeView ParentTree
        {
            get { return _parentTree; }
            internal set { _parentTree = value; }
        }

        /// <summary>
        /// The finalizer path only drops references and does not touch the items.
        /// </summary>
        ~CustomTreeView()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            if (_isDisposed) { return; }
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // References are cleared on both the Dispose and finalizer paths.
            _parentTree = null;
            _objectBrowserService = null;
            if (disposing)
            {
                // Only an explicit Dispose disposes each item and empties the collection.
                foreach (object o in base.Items)
                {
                    if (o is IDisposable) { (o as IDisposable).Dispose(); }
                }
                Items.Clear();
            }
        }

        public bool IsDisposed { get { return _isDisposed; } }
    }

    internal class DummyItem : TreeViewItem
    {
        public DummyItem()
        {

        }
    }
}
