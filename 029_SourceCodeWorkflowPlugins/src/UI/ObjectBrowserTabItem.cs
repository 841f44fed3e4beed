/*
 * A tab that owns a CustomTreeView as its View and raises the view's SelectedItemChanged again as
 * its own event, keeping the original sender. It keeps the tab's root item, plugin and object
 * browser service, and setting the service also passes it to the view. AttachedEventsToRootItem is
 * only stored here for callers. Disposal unhooks and disposes the view, then drops every
 * reference.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Plugins.UI
{
    public class ObjectBrowserTabItem : TabItem, IDisposable
    {
        static ObjectBrowserTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ObjectBrowserTabItem), new FrameworkPropertyMetadata(typeof(ObjectBrowserTabItem)));
        }

        public ObjectBrowserTabItem()
        {
            // The view is created here, so View is non-null from construction until Dispose.
            _view = new CustomTreeView();
            _view.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(_view_SelectedItemChanged);
        }

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        private TreeView _view;
        private ObjectBrowser.IObjectBrowserItem _rootItem;
        private ObjectBrowser.IObjectBrowserPlugin _plugin;
        private IObjectBrowserService _objectBrowserService;
        private bool _attachedEventsToRootItem;
        private bool _isDisposed;

        /// <summary>
        /// Passes the view's sender through rather than the tab, so handlers see the tree view as
        /// the sender.
        /// </summary>
        private void _view_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (SelectedItemChanged != null)
            {
                SelectedItemChanged(sender, e);
            }
        }

        public TreeView View
        {
            get { return _view; }
        }

        public ObjectBrowser.IObjectBrowserItem RootItem
        {
            get { return _rootItem; }
            set { _rootItem = value; }
        }

        public ObjectBrowser.IObjectBrowserPlugin Plugin
        {
            get { return _plugin; }
            set { _plugin = value; }
        }

        public IObjectBrowserService ObjectBrowserService
        {
            get { return _objectBrowserService; }
            internal set
            {
                _objectBrowserService = value;
                // The view is always a CustomTreeView from the constructor; the type check only
                // guards the cast.
                if (_view is CustomTreeView)
                {
                    ((CustomTreeView)_view).ObjectBrowserService = value;
                }
            }
        }

        public bool AttachedEventsToRootItem
        {
            get { return _attachedEventsToRootItem; }
            set { _attachedEventsToRootItem = value; }
        }

        ~ObjectBrowserTabItem()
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

        /// <summary>
        /// The finalizer path skips the view and only clears the event and the references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_view != null)
                {
                    // A new delegate instance still unsubscribes, because delegates compare equal
                    // by target and method.
                    _view.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(_view_SelectedItemChanged);
                    if (_view is IDisposable) { (_view as IDisposable).Dispose(); }
                }
                _view = null;
            }
            // Clearing the event drops every external subscriber.
            SelectedItemChanged = null;
            _rootItem = null;
            _objectBrowserService = null;
            _plugin = null;
        }

        public bool IsDisposed { get { return _isDisposed; } }
    }
}
