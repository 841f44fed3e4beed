using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Interfaces;

namespace SourceCode.Workflow.Plugins.UI
{
    /// <summary>
    /// The object browser control: one tab for each visible plugin of the object browser service,
    /// holding that plugin's tree. Double-clicks and selection changes of the trees are raised
    /// from here to the host.
    /// </summary>
    public class ObjectBrowserTreeView : TabControl, IContextBrowser
    {
        private static bool _busyApplyingTemplate;
        private IServiceProvider _serviceProvider;
        private IObjectBrowserService _objectBrowserService;
        private IntPtr _windowHandle;
        private bool _isDisposed;

        public event EventHandler<ContextBrowserEventArgs> ItemDoubleClick;
        public event EventHandler BeforeDoDragDrop;
        public event EventHandler<ObjectBrowserTreeViewItemArgs> SelectedItemChanged;

        /// <summary>
        /// True while a tab's template is applied; the trees ignore selection changes meanwhile.
        /// </summary>
        public static bool BusyApplyingTemplate
        {
            get { return _busyApplyingTemplate; }
        }

        /// <summary>
        /// The menu service the tree items show their verbs through when the host offers none.
        /// </summary>
        public static IMenuCommandService MenuService { get; set; }

        public IServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
        }

        public IObjectBrowserService ObjectBrowserService
        {
            get { return _objectBrowserService; }
        }

        public ObjectBrowserTabItem SelectedTab
        {
            get { return SelectedItem as ObjectBrowserTabItem; }
        }

        public bool UseVisualStudioMenu { get; set; }

        public IntPtr WindowHandle
        {
            get
            {
                if (_windowHandle == IntPtr.Zero)
                {
                    HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                    if (source != null) return source.Handle;
                }
                return _windowHandle;
            }
        }

        /// <summary>
        /// Builds a tab for each visible plugin of the object browser service that the provider
        /// gives, after handing the plugins the context when one is given.
        /// </summary>
        public void Initialize(object context, IServiceProvider provider)
        {
            _serviceProvider = provider;
            if (provider == null) return;
            _objectBrowserService = provider.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService;
            if (MenuService == null) MenuService = provider.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
            if (_objectBrowserService == null) return;
            if (context != null) _objectBrowserService.Context = context;

            foreach (ObjectBrowser.IObjectBrowserPlugin plugin in _objectBrowserService.ObjectBrowserPluginsManager.ObjectBrowserPlugins)
            {
                if (!plugin.IsVisible || plugin.RootItem == null) continue;
                plugin.Activate();

                ObjectBrowserTabItem tab = new ObjectBrowserTabItem();
                tab.Header = plugin.RootItem.Text;
                tab.Plugin = plugin;
                tab.RootItem = plugin.RootItem;
                tab.ObjectBrowserService = _objectBrowserService;
                ((CustomTreeView)tab.View).ParentTree = this;
                tab.View.Items.Add(CreateTreeViewItem(plugin.RootItem));
                tab.Content = tab.View;
                tab.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(Tab_SelectedItemChanged);
                Items.Add(tab);
            }
        }

        public void SetParentWindowHandle(IntPtr windowHandle)
        {
            _windowHandle = windowHandle;
            if (_objectBrowserService != null) _objectBrowserService.WindowHandle = windowHandle;
        }

        public IContextBrowserItem GetSelectedItem()
        {
            if (SelectedTab == null) return null;
            return SelectedTab.View.SelectedItem as IContextBrowserItem;
        }

        /// <summary>
        /// The path's first entry names the plugin type, the others the item texts from the root
        /// down, as CustomTreeView records them. Items on the way are expanded as recorded, and the
        /// last one found is selected.
        /// </summary>
        public void SetSelectedPath(List<TreeItemState> path)
        {
            if (path == null || path.Count == 0) return;
            foreach (object o in Items)
            {
                ObjectBrowserTabItem tab = o as ObjectBrowserTabItem;
                if (tab == null || tab.Plugin == null || tab.Plugin.GetType().FullName != path[0].Name) continue;
                SelectedItem = tab;

                ItemsControl level = tab.View;
                ObjectBrowserTreeViewItem found = null;
                for (int i = 1; i < path.Count && level != null; i++)
                {
                    ObjectBrowserTreeViewItem next = null;
                    foreach (object child in level.Items)
                    {
                        ObjectBrowserTreeViewItem item = child as ObjectBrowserTreeViewItem;
                        if (item != null && item.Text == path[i].Name) { next = item; break; }
                    }
                    if (next == null) break;
                    if (path[i].IsExpanded || i < path.Count - 1) next.IsExpanded = true;
                    found = next;
                    level = next;
                }
                if (found != null) found.IsSelected = true;
                return;
            }
        }

        /// <summary>
        /// Called by a tree when an item is double-clicked within its bounds.
        /// </summary>
        protected internal void OnDoubleClick(ObjectBrowserTreeViewItem item)
        {
            if (ItemDoubleClick != null) ItemDoubleClick(this, new ContextBrowserEventArgs(item));
        }

        public override void OnApplyTemplate()
        {
            _busyApplyingTemplate = true;
            try
            {
                base.OnApplyTemplate();
            }
            finally
            {
                _busyApplyingTemplate = false;
            }
        }

        private ObjectBrowserTreeViewItem CreateTreeViewItem(ObjectBrowser.IObjectBrowserItem rootItem)
        {
            ObjectBrowserTreeViewItem item = new ObjectBrowserTreeViewItem(rootItem);
            item.ObjectBrowserService = _objectBrowserService;
            item.ServiceProvider = _serviceProvider;
            item.WindowHandle = _windowHandle;
            item.Platform = PlatformDestination.WPF;
            item.UIManager = _objectBrowserService.ObjectBrowserUIManager;
            item.ParentTreeView = this;
            return item;
        }

        /// <summary>
        /// Called by a tree item just before it starts dragging.
        /// </summary>
        internal void OnBeforeDoDragDrop()
        {
            if (BeforeDoDragDrop != null) BeforeDoDragDrop(this, EventArgs.Empty);
        }

        private void Tab_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (SelectedItemChanged != null) SelectedItemChanged(this, new ObjectBrowserTreeViewItemArgs(e.NewValue as ObjectBrowserTreeViewItem));
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            foreach (object o in Items)
            {
                if (o is IDisposable) ((IDisposable)o).Dispose();
            }
            Items.Clear();
            ItemDoubleClick = null;
            BeforeDoDragDrop = null;
            SelectedItemChanged = null;
            _objectBrowserService = null;
            _serviceProvider = null;
            _isDisposed = true;
        }
    }
}
