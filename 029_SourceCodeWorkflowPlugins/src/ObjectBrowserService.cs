/*
 * Coordinates the object browser plugins. It holds the current context, selected path, window
 * handle and filter, and pushes each of them into every plugin of a lazily created plugins
 * manager. Setting Site creates that manager if needed and points it at the new provider. It also
 * registers this instance as IObjectBrowserService in the site's service container and in the
 * design surface manager's container, when either can be found. Context changes follow the
 * disposal of component contexts and reactivate the selected plugin of a lazily created UI
 * manager. Context browsers are built as separate tree views that share none of this state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.ComponentModel;

using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Interfaces;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Plugins.UI;


namespace SourceCode.Workflow.Plugins
{
    public class ObjectBrowserService : IObjectBrowserService, IContextBrowserService, IServiceProvider, IDisposable, IEnvironmentService
    {

        #region Events and Event Handlers

        public event EventHandler<ObjectBrowser.SelectedPathChangedEventArgs> SelectedPathChanged;
       
        #endregion

        #region Private Members
        List<TreeItemState> _selectedPath;
        ObjectBrowser.IObjectBrowserPluginsManager _objectBrowserPluginsManager;
        ObjectBrowser.IObjectBrowserUIManager _objectBrowserUIManager;
        object _context;
        IServiceProvider _site;
        /// <summary>
        /// Held weakly, so the service does not keep its parent alive; Parent returns null once the
        /// target has been collected.
        /// </summary>
        WeakReference _parent;
        IntPtr _handle;


        #endregion
        #region Constructors

        public ObjectBrowserService()
        {           
            _selectedPath = new List<TreeItemState>();
            CanChangeContext = true;
        }

        #endregion

        #region Properties

        public object Parent
        {
            get
            {
                if (_parent != null)
                {
                    return _parent.Target;
                }
                return null;
            }
            set
            {
                // The existing WeakReference is retargeted instead of replaced; a new one is
                // created only on the first assignment or after Dispose has cleared the field.
                if (_parent != null)
                {
                    _parent.Target = value;
                }
                else
                {
                    _parent = new WeakReference(value);
                }
            }

        }

        public IntPtr WindowHandle
        {
            get
            {
                return _handle;
            }
            set
            {
                _handle = value;

                // Reading ObjectBrowserPluginsManager creates the manager if it does not exist
                // yet, so setting the handle can be the call that loads the plugins.
                foreach (ObjectBrowser.IObjectBrowserPlugin plugin in this.ObjectBrowserPluginsManager.ObjectBrowserPlugins)
                {
                    plugin.WindowHandle = value;
                }
            }
        }
        public List<TreeItemState> SelectedPath
        {
            get
            {
                return _selectedPath;
            }
            set
            {
                
                // Contents are copied into the existing list, so callers still holding the list
                // returned by the getter see the new path. Only after Dispose, when the field is
                // null, is the caller's list adopted directly.
                if (_selectedPath != null)
                {
                    _selectedPath.Clear();
                    foreach (TreeItemState t in value)
                    {
                        _selectedPath.Add(t);
                    }
                    
                }
                else
                {
                    _selectedPath = value;
                }

                // Subscribers receive the list that was passed in, not the internal copy.
                if (this.SelectedPathChanged != null)
                {
                    this.SelectedPathChanged(this, new ObjectBrowser.SelectedPathChangedEventArgs(value));
                }
                
            }
        }

        public bool CanChangeContext { get; set; }

        public object Context
        {
            get
            {
                return _context;
            }
            set
            {

                // When context changes are locked, the assignment is dropped silently and plugins
                // keep the old context.
                if (!this.CanChangeContext)
                {
                    return;
                }


                // The handler is added to the new component before it is removed from the old one.
                // Reassigning the same component therefore adds a second handler and then removes
                // one, leaving one handler attached.
                if (value is IComponent)
                {
                    ((IComponent)value).Disposed += new EventHandler(ContextObjectDisposed);
                }


                if (_context is IComponent)
                {
                    ((IComponent)_context).Disposed -= new EventHandler(ContextObjectDisposed);
                }

                    
                // The field is assigned before the plugins manager is read, because creating the
                // manager calls this setter again with _context; that nested call must already see
                // the new value.
                _context = value;

                foreach (ObjectBrowser.IObjectBrowserPlugin plugin in this.ObjectBrowserPluginsManager.ObjectBrowserPlugins)
                {
                    plugin.Context = value;
                }

                // Reading ObjectBrowserUIManager here creates the UI manager on first use, which
                // selects the first plugin before Activate is called.
                if (this.ObjectBrowserUIManager != null && this.ObjectBrowserUIManager.SelectedPlugin != null)
                {
                    this.ObjectBrowserUIManager.SelectedPlugin.Activate();
                }
            }
        }

        private void ContextObjectDisposed(object sender, EventArgs e)
        {
            // When the context component is disposed, the reset goes through the Context setter.
            // It therefore clears the context from every plugin and is still subject to
            // CanChangeContext.
            if (_context is IComponent)
            {
                ((IComponent)_context).Disposed -= new EventHandler(ContextObjectDisposed);
            }

            this.Context = null;
        }

        public ObjectBrowser.IObjectBrowserPluginsManager ObjectBrowserPluginsManager
        {
            get
            {
                if (_objectBrowserPluginsManager == null)
                {
                    // The field is assigned before Context is set because the Context setter reads
                    // this property again; reversing the order would recurse. Setting Context to
                    // the current context pushes it into the new plugins.
                    _objectBrowserPluginsManager = new ObjectBrowser.ObjectBrowserPluginsManager(this.Site);
                    // The manager gets the site both through its constructor and here; a later
                    // Site assignment updates it again.
                    _objectBrowserPluginsManager.Site = this.Site;
                    this.Context = _context;
                }

                return _objectBrowserPluginsManager;
            }
        }

        public ObjectBrowser.IObjectBrowserUIManager ObjectBrowserUIManager
        {
            get
            {
                if (_objectBrowserUIManager == null)
                {
                    _objectBrowserUIManager = new ObjectBrowser.ObjectBrowserUIManager();

                    // A new UI manager starts with the first plugin selected; with no plugins,
                    // SelectedPlugin stays unset.
                    if (this.ObjectBrowserPluginsManager != null && this.ObjectBrowserPluginsManager.ObjectBrowserPlugins.Count > 0)
                    {
                        _objectBrowserUIManager.SelectedPlugin = this.ObjectBrowserPluginsManager.ObjectBrowserPlugins[0];
                    }
                }

                return _objectBrowserUIManager;
            }
        }
        #endregion

        #region Public Methods

        public void SetFilter(Type[] filter)
        {
            foreach (ObjectBrowser.IObjectBrowserPlugin plugin in this.ObjectBrowserPluginsManager.ObjectBrowserPlugins)
            {
                // Every plugin receives the same array instance.
                plugin.Filter = filter;
            }
        }

        public void ResetFilter()
        {
            foreach (ObjectBrowser.IObjectBrowserPlugin plugin in this.ObjectBrowserPluginsManager.ObjectBrowserPlugins)
            {
                plugin.IsVisible = true;
                ResetNodes(plugin.RootItem);
            }
        }

        /// <summary>
        /// Marks an item visible and walks down only through children that declare at least one
        /// contained type. A child with a null or empty ContainedTypes is neither made visible nor
        /// descended into.
        /// </summary>
        private void ResetNodes(ObjectBrowser.IObjectBrowserItem item)
        {
            item.IsVisible = true;

            foreach (ObjectBrowser.IObjectBrowserItem childItem in item.Items)
            {
                if (childItem.ContainedTypes != null && childItem.ContainedTypes.Length > 0)
                {
                    ResetNodes(childItem);
                }
            }
        }



        #endregion

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            // Services are resolved only through the site; before a site is assigned every lookup
            // returns null.
            if (this.Site != null)
            {
                return this.Site.GetService(serviceType);
            }

            return null;
        }

        #endregion

        #region IObjectBrowserService Members

        public IServiceProvider Site
        {
            get
            {
                return _site;
            }
            set
            {
                // The field is set first because the plugins manager getter and GetService below
                // both read Site.
                _site = value;

                // The null check reads the property, so this line creates the plugins manager, and
                // pushes the current context into it, if it does not exist yet.
                if (_site != null && ObjectBrowserPluginsManager != null) {
                    _objectBrowserPluginsManager.Site = _site;
                }

                IServiceContainer serviceContainer = this.GetService(typeof(IServiceContainer)) as IServiceContainer;

                if (serviceContainer != null)
                {
                    serviceContainer.AddService(typeof(IObjectBrowserService), this);
                }

                // The service is registered a second time in the design surface manager's own
                // container, so it can also be resolved through that manager.
                DesignSurfaceManager manager = this.GetService(typeof(DesignSurfaceManager)) as DesignSurfaceManager;

                if (manager != null)
                {
                    IServiceContainer dsServiceContainer = manager.GetService(typeof(IServiceContainer)) as IServiceContainer;
                    if (dsServiceContainer != null)
                    {
                        dsServiceContainer.AddService(typeof(IObjectBrowserService), this);
                    }
                }   
            }
        }
        #endregion

        #region Destructor
        ~ObjectBrowserService()
        {
            Dispose(false);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Managers are disposed only on an explicit Dispose. The finalizer path skips them and
            // only clears the references.
            if (disposing)
            {
                if (_objectBrowserPluginsManager != null)
                {
                    _objectBrowserPluginsManager.Dispose();
                }

                if (_objectBrowserUIManager != null)
                {
                    _objectBrowserUIManager.Dispose();
                }

                if (_selectedPath != null)
                {
                    _selectedPath.Clear();
                }
            }

            // Fields are cleared on both paths; a later SelectedPath assignment then adopts the
            // caller's list, and the lazy getters would build new managers.
            _selectedPath = null;
            _context = null;
            _handle = IntPtr.Zero;
            _site = null;
            _parent = null;
            _objectBrowserPluginsManager = null;
            _objectBrowserUIManager = null;
        }

        #endregion

        #region IContextBrowserService Members

        /// <summary>
        /// Each call returns a new tree view initialised with the given context and provider, not
        /// with this service's own context or site.
        /// </summary>
        public IContextBrowser CreateContextBrowser(object context, IServiceProvider provider)
        {
            ObjectBrowserTreeView objectBrowserTreeView = new ObjectBrowserTreeView();
            objectBrowserTreeView.Initialize(context, provider);
            return objectBrowserTreeView;
        }

        #endregion
    }
}
