using System;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Carries the plugin's new context. A handler sets QueryItem when the context is one the
    /// plugin works with.
    /// </summary>
    public class ContextChangedEventArgs : EventArgs
    {
        private object _context;

        public ContextChangedEventArgs(object context)
        {
            _context = context;
        }

        public object Context
        {
            get { return _context; }
        }

        public bool QueryItem { get; set; }
    }
}
