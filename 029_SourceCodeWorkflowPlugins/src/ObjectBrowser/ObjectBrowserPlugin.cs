using System;
using System.Windows.Input;
using System.ComponentModel.Design;
using System.Collections.Generic;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Item Child Visibility event arguments.
    /// </summary>
    public class VisibilityEventArgs : EventArgs
    {
        bool _isVisible;

        /// <summary>
        /// Carries the value IsVisible was just set to, whether or not it changed.
        /// </summary>
        public VisibilityEventArgs(bool isVisible)
        {
            _isVisible = isVisible;
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
        }
    }


    /// <summary>
    /// Abstract base class for the ObjectBrowserPlugin items
    /// </summary>
    public abstract class ObjectBrowserPlugin : SourceCode.Workflow.Plugins.ObjectBrowser.IObjectBrowserPlugin
    {
        #region Private members

        private bool _resetBusy = false;
        /// <summary>
        /// Passed to the root item as the old context on the next change. It is null for the first
        /// change.
        /// </summary>
        private object _previousContext = null;

        private ObjectBrowserItem _rootItem;
        private Dictionary<string, ObjectBrowserImage> _images;
        private Dictionary<string, ObjectBrowserImage> _collapsedImages;
        private IServiceProvider _site;
        private IntPtr _windowHandle;
        private bool _isVisible = true;
        private bool _isVisibleWithNoContext;
        private bool _requiresContext;
        private object _context;
        private bool _resetPending;
        private Type[] _filter;
        private Type[] _containedTypes;

        #endregion

        /// <summary>
        /// raised by the ObjectBrowser when the plugin is required to recreate the node tree
        /// </summary>
        public event EventHandler ResetPlugin;
        public event EventHandler<ContextChangedEventArgs> ContextChanged;
        public event EventHandler<FilteringChangedEventArgs> FilterChanged;
        public event EventHandler<VisibilityEventArgs> VisibilityChanged;
        public event EventHandler<ObjectBrowserTextEditEventArgs> ItemAfterTextEdit;

        /// <summary>
        /// The root item sees the old and new context before external handlers run, and only then
        /// is the new context remembered as previous.
        /// </summary>
        protected virtual void OnContextChanged(object item, ContextChangedEventArgs e)
        {
            if (RootItem != null) RootItem.ContextChanged(_previousContext, e.Context);
            if (ContextChanged != null) ContextChanged(this, e);
            _previousContext = e.Context;
        }

        /// <summary>
        /// With no root item, nothing is added to searchResults.
        /// </summary>
        public void Search(string searchString, ObjectBrowserItemCollection searchResults, bool quickSearch)
        {
            if (RootItem != null) RootItem.Search(searchString, searchResults, quickSearch);
        }

        /// <summary>
        /// signal the plugin that is active and that it must check the Context and reset the tree if required.
        /// </summary>
        public void Activate()
        {
            // The flag is cleared before the reset, so a reset that sets it again stays pending
            // for the next activation.
            if (this.ResetPending == true)
            {
                this.ResetPending = false;
                OnReset(this, new EventArgs());
            }

            OnActivate();
        }

        #region Properties

        /// <summary>
        /// sited service provider object
        /// </summary>
        public IServiceProvider Site
        {
            get
            {
                return _site;
            }
            set
            {
                _site = value;
            }
        }

        /// <summary>
        /// child items must raise this event so that the plugin may respond
        /// </summary>
        /// <param name="item">child item that raised the mouse click</param>
        /// <param name="e">Mouse buttons</param>
        protected internal virtual void OnClick(object item, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// child items must raise this event so that the plugin may respond
        /// </summary>
        /// <param name="item">child item that raised the mouse click</param>
        /// <param name="e">Mouse buttons</param>
        protected internal virtual void OnDoubleClick(object item, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// child items must raise this event so that the plugin may respond
        /// </summary>
        /// <param name="item">child item that raised the mouse click</param>
        /// <param name="e">KeyEventArgs</param>
        protected internal virtual void OnKeyDown(object item, KeyEventArgs e)
        {

        }

        /// <summary>
        /// occurs after label has been edited
        /// </summary>
        /// <param name="e"></param>
        protected internal virtual void OnItemAfterTextEdit(ObjectBrowserItem item, ObjectBrowserTextEditEventArgs e)
        {
            // A local copy keeps the handler list from changing between the null check and the
            // call.
            EventHandler<ObjectBrowserTextEditEventArgs> tmpEvent = ItemAfterTextEdit;
            if (tmpEvent != null)
            {
                tmpEvent(item, e);
                // The edited text is applied only when a handler is subscribed and did not cancel.
                // With no subscriber the item keeps its old text.
                if (e.CancelEdit == false)
                {
                    item.Text = e.Text;
                }
            }
        }

        /// <summary>
        /// occurs when drag operations has passed over the node
        /// </summary>
        /// <param name="item">the node to which drag and drop occurred</param>
        /// <param name="e">drag and drop arguments</param>
        protected internal virtual void OnDragOver(object item, ObjectBrowserDragEventArgs e)
        {

        }

        /// <summary>
        /// occurs when drag operations has completed over the node
        /// </summary>
        /// <param name="item">the node to which drag and drop occurred</param>
        /// <param name="e">drag and drop arguments</param>
        protected internal virtual void OnDragDrop(object item, ObjectBrowserDragEventArgs e)
        {

        }

        /// <summary>
        /// Root node to be displed in the ObjectBrowser
        /// </summary>
        public ObjectBrowserItem RootItem
        {
            get
            {
                return _rootItem;
            }
            set
            {
                // value must not be null. The root is linked back to this plugin, and its item
                // collection is told its parent.
                _rootItem = value;
                _rootItem.ObjectBrowserPlugin = this;
                _rootItem.Items.Parent = _rootItem;
            }
        }

        /// <summary>
        /// Buffersed image list for protected form circular references
        /// </summary>
        public Dictionary<string, ObjectBrowserImage> Images
        {
            get
            {
                // Created on first use and nulled by Dispose. Keys are image names, and
                // Dictionary.Add throws on a duplicate key.
                if (_images == null) _images = new Dictionary<string, ObjectBrowserImage>();
                return _images;
            }
        }


        /// <summary>
        /// Buffersed image list for collapsed nodes for protected form circular references
        /// </summary>
        public Dictionary<string, ObjectBrowserImage> CollapsedImages
        {
            get
            {
                if (_collapsedImages == null) _collapsedImages = new Dictionary<string, ObjectBrowserImage>();
                return _collapsedImages;
            }
        }

        /// <summary>
        /// Algorithm for gaining context in the plugin
        /// </summary>
        protected virtual void OnActivate()
        {

        }

        /// <summary>
        /// Algorithm for resetting the plugin
        /// </summary>
        protected virtual void OnReset(object sender, EventArgs e)
        {
            // Requires RootItem to be set. The root is made visible again before its children are
            // dropped.
            RootItem.IsVisible = true;

            foreach (IObjectBrowserItem item in RootItem.Items)
            {
                // Children that are EnvironmentPluginRoot are removed from the tree but not
                // disposed here.
                if (item != null) if (!(item is EnvironmentSettings.EnvironmentPluginRoot))item.Dispose();
            }

            RootItem.Items.Clear();
            
            // Raised after the root is emptied, so handlers rebuild into an empty tree.
            if (ResetPlugin != null) ResetPlugin(this, e);
        }

        /// <summary>
        /// Handle to a Win32Windows Window
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return _windowHandle; }
            set { _windowHandle = value; }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                // Raised on every assignment, even when the value does not change.
                if (VisibilityChanged != null) VisibilityChanged(this, new VisibilityEventArgs(value));
            }
        }

        public bool IsVisibleWithNoContext
        {
            get
            {
                return _isVisibleWithNoContext;
             }
            set
            {
                _isVisibleWithNoContext = value;
            }
        }

        public bool RequiresContext
        {
            get
            {
                return _requiresContext;
            }
            set
            {
                _requiresContext = value;
            }
        }

        public void Reset()
        {
            OnReset(this, new EventArgs());
        }

        /// <summary>
        /// used to provide context in which the Plugin will operate
        /// </summary>
        public object Context
        {
            get
            {
                return _context;
            }
            set
            {
                // For object this is reference equality. Two separately boxed equal values, such
                // as 5 and 5, count as a change.
                if(_context == value) return;  // context already set - do nothing.
                _context = value;
                OnContextChanged(this, new ContextChangedEventArgs(_context));
                // The reset follows the change notification, so the tree is rebuilt for the new
                // context. _resetBusy suppresses it.
                if(_resetBusy == false) this.Reset();
            }
        }

        /// <summary>
        /// this is used to transpose a service so that no service coupling is required between the OjbectBrowserApplication and the ObjectBrowserPlugin
        /// </summary>
        /// <param name="serviceType">Service to be requested from host - service broker algorithm</param>
        /// <returns>Typed object</returns>
        public object GetService(Type serviceType)
        {
            // Returns null when no site is set.
            if (Site != null) return Site.GetService(serviceType);
            return null;
        }

        public bool ResetPending
        {
            get
            {
                return _resetPending;
            }
            set
            {
                _resetPending = value;
            }
        }

        public Type[] Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                _filter = value;

                // The plugin's own filtering runs before external FilterChanged handlers, and both
                // run even if the same array is assigned again.
                FilteringChangedEventArgs args = new FilteringChangedEventArgs(value);

                OnFilterChanged(args);
                if (FilterChanged != null)
                {
                    FilterChanged(this, args);
                }
            }
        }

        public Type[] ContainedTypes
        {
            get
            {
                return _containedTypes;
            }
            set
            {
                _containedTypes = value;
            }
        }

        /// <summary>
        /// this will filter tree nodes based upon the passed in Type[] array
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnFilterChanged(FilteringChangedEventArgs args)
        {
            // A null or empty filter leaves both plugin visibility and the root filter as they
            // were.
            if (args.Filter == null)
            {
                return;
            }

            if (args.Filter != null && args.Filter.Length == 0)
            {
                return;
            }

            bool isVisible = false;

            // Types match only by exact equality, so a subclass of a contained type does not
            // count. With ContainedTypes null the plugin is never hidden, and the filter goes
            // straight to the root.
            if (ContainedTypes != null && args.Filter != null)
            {
                foreach (Type filterType in args.Filter)
                {
                    foreach (Type containedType in ContainedTypes)
                    {
                        if (containedType.Equals(filterType))
                        {
                            isVisible = true;
                            break;
                        }
                    }
                }

                if (isVisible == false)
                {
                    // No contained type matched, so the plugin is hidden and the root is not
                    // filtered.
                    IsVisible = false;
                    return;
                }

                if (IsVisible == false) IsVisible = true;
            }

            RootItem.SetFilter(args.Filter);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The finalizer path only nulls fields. Images and the root item are disposed only from
        /// Dispose().
        /// </summary>
        ~ObjectBrowserPlugin()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by an instance of the class
        /// </summary>
        public void Dispose()
        {
            // A second call finds the fields already null and disposes nothing further.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by an instance of the class
        /// </summary>
        /// <param name="disposing">Indicates whether free resources</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                // Images
                if (_images != null)
                {
                    foreach (KeyValuePair<string, ObjectBrowserImage> keyvaluepair in _images)
                    {
                        keyvaluepair.Value.Dispose();
                    }
                    _images.Clear();
                }

                if (_collapsedImages != null)
                {
                    foreach (KeyValuePair<string, ObjectBrowserImage> keyvaluepair in _collapsedImages)
                    {
                        if(keyvaluepair.Value != null) keyvaluepair.Value.Dispose();
                    }
                    _collapsedImages.Clear();
                }

                if (_rootItem != null) _rootItem.Dispose();
            }
            // These are cleared on both the dispose and the finalizer path.
            _previousContext = null;
            _containedTypes = null;
            _context = null;
            _filter = null;
            
            _rootItem = null;
            _windowHandle = IntPtr.Zero;

            _rootItem = null;
            _images = null;
            _collapsedImages = null;
            _site = null;
            ResetPlugin = null;
            ContextChanged = null;
            FilterChanged = null;
            VisibilityChanged = null;
            ItemAfterTextEdit = null;
        }

        #endregion
    }
}
