/*
 * Holds the object browser's UI-side state: a table of trees, the selected plugin, the current
 * context and a UIState. Setting Context passes the value to the selected plugin and then
 * activates it. Changing SelectedPlugin on its own pushes nothing, so a newly selected plugin gets
 * the context only when Context is set again.
 */
using System;
using System.Collections;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Design.SmartObjects;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    public class ObjectBrowserUIManager : IObjectBrowserUIManager
    {
        #region Private Members

        private UIState _state;
        private System.Collections.Hashtable _objectbrowsertrees;
        private IObjectBrowserPlugin _selectedPlugin;
        private object _context;

        #endregion

        #region Constructors

        public ObjectBrowserUIManager()
        {
            _state = new UIState();
            // Starts with a capacity of 5; the table grows as needed.
            _objectbrowsertrees = new Hashtable(5);
        }

        #endregion

        public System.Collections.Hashtable ObjectBrowserTrees
        {
            get { return _objectbrowsertrees; }
        }

        public IObjectBrowserPlugin SelectedPlugin
        {
            get { return _selectedPlugin; }
            set { _selectedPlugin = value; }
        }

        public object Context
        {
            get { return _context; }
            set
            {
                _context = value;
                if (_selectedPlugin != null)
                {
                    // Order matters here. For an ObjectBrowserPlugin, setting a different context
                    // raises its context change and resets its tree. Activate then runs any
                    // pending reset and OnActivate with that context already in place.
                    _selectedPlugin.Context = value;
                    _selectedPlugin.Activate();
                }
            }
        }

        public UIState State
        {
            get { return _state; }
        }

        #region IDisposable Members

        ~ObjectBrowserUIManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // On both the Dispose and the finalizer path, the trees table is cleared and every
            // reference is dropped.
            if (_objectbrowsertrees != null)
            {
                _objectbrowsertrees.Clear();
            }

            _objectbrowsertrees = null;
            _selectedPlugin = null;
            _state = null;
            _context = null;
        }

        #endregion
    }
}
