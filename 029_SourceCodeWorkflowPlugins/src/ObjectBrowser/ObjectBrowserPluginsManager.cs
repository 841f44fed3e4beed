/*
 * Builds and owns the list of object browser plugins declared in configuration. Refresh stores the
 * service provider, clears the list and creates every configured plugin again. A plugin that fails
 * to construct is wrapped in a RecoveryPlugin, so the failure still shows as an entry. After that,
 * the types in each plugin's assembly are scanned for ParentObjectBrowserItemAttribute. The Site
 * setter pushes a new provider to all listed plugins, Search passes the query to each in list
 * order, and Dispose disposes each one.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using SourceCode.Configuration;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    public class ObjectBrowserPluginsManager : IObjectBrowserPluginsManager
    {
        private List<IObjectBrowserPlugin> _objectBrowserPlugins;
        private IServiceProvider _site;
        private bool _disposed;

        /// <summary>
        /// With no site, the plugins are created without a Site; setting Site later reaches them
        /// through the setter.
        /// </summary>
        public ObjectBrowserPluginsManager() : this(null)
        {
        }

        public ObjectBrowserPluginsManager(IServiceProvider site)
        {
            Refresh(site);
        }

        public void Refresh(IServiceProvider site)
        {
            _site = site;
            InitializeObjectBrowserPlugins();
            InitializeMetaData();
        }

        public IServiceProvider Site
        {
            get { return _site; }
            set 
            { 
                _site = value; 
                // Only plugins already in the list are updated here; plugins created by a later
                // Refresh take the site from _site instead.
                foreach(IObjectBrowserPlugin plugin in _objectBrowserPlugins)
                {
                    plugin.Site = value;
                } 
            }
        }

        public List<IObjectBrowserPlugin> ObjectBrowserPlugins
        {
            get
            {
                // Created lazily, so the Clear and Add calls made during the first initialisation
                // have a list to work on.
                if (_objectBrowserPlugins == null) _objectBrowserPlugins = new List<IObjectBrowserPlugin>();
                return _objectBrowserPlugins;
            }
        }

        public bool IsDisposed
        {
            get { return _disposed; }
        }

        public virtual void InitializeObjectBrowserPlugins()
        {
            ObjectBrowserPlugins.Clear();

            foreach (PluginElement e in ConfigurationManager.Plugins)
            {
                // Stays null when CreateInstance throws, so the recovery plugin gets null for the
                // instance, along with the configuration element and the exception.
                object TempPlugin = null;
                try
                {
                    TempPlugin = e.CreateInstance();
                }
                catch (Exception TypeException)
                {
                   // Creation failures are not rethrown: the element and the exception are
                   // wrapped, and loading goes on with the next configured plugin.
                   SourceCode.Workflow.Plugins.ErrorRecovery.RecoveryPlugin tmpPlugin =  new SourceCode.Workflow.Plugins.ErrorRecovery.RecoveryPlugin(e, TempPlugin, TypeException);
                    if(_site != null)
                        tmpPlugin.Site = _site;
                    ObjectBrowserPlugins.Add(tmpPlugin );
                    continue;
                }

                // An instance that does not implement IObjectBrowserPlugin is dropped with no list
                // entry and no error.
                if (TempPlugin is IObjectBrowserPlugin )
                {
                    IObjectBrowserPlugin tmpPlugin = TempPlugin as IObjectBrowserPlugin;
                    if (_site != null)
                        tmpPlugin.Site = _site;

                    ObjectBrowserPlugins.Add(tmpPlugin);
                }
            }
        }

        #region IObjectBrowserSearch Members

        public void Search(string searchString, ObjectBrowserItemCollection searchResults, bool quickSearch)
        {
            // Every entry is searched through the plugin interface, so one that only implements
            // it takes part too.
            foreach (IObjectBrowserPlugin plugin in ObjectBrowserPlugins)
            {
                plugin.Search(searchString, searchResults, quickSearch);
            }
        }

        #endregion

        private void InitializeMetaData()
        {
            foreach (IObjectBrowserPlugin plugin in ObjectBrowserPlugins)
            {
                foreach (Type type in plugin.GetType().Assembly.GetTypes())
                {
                    foreach (object obj in type.GetCustomAttributes(typeof(ParentObjectBrowserItemAttribute), false))
                    {
                    }
                }
            }
        }

        #region GetService Implementation

        public object GetService(Type serviceType)
        {
            // Returns null when no site is set, so callers must handle a missing service.
            if (Site != null) return Site.GetService(serviceType);
            return null;
        }
        #endregion

        #region IDisposable Members

        ~ObjectBrowserPluginsManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // The flag is set before the plugins are disposed, so IsDisposed already reads true
            // while Dispose(true) runs.
            _disposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // Plugins are disposed only on an explicit Dispose; the finalizer path just drops the
            // list and site references.
            if (disposing == true)
            {
                if (_objectBrowserPlugins != null)
                {
                    foreach (IObjectBrowserPlugin plugin in _objectBrowserPlugins)
                    {
                        plugin.Dispose();
                    }
                    _objectBrowserPlugins.Clear();
                }
            }
            _objectBrowserPlugins = null;
            _site = null;
        }
        #endregion
    }
}
