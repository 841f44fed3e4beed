using System;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Collects the menu verbs an item offers when its context menu is asked for.
    /// </summary>
    public class QueryMenuEventArgs : EventArgs
    {
        private ObjectBrowserItem _item;
        private ObjectBrowserVerbCollection _verbs = new ObjectBrowserVerbCollection();

        public QueryMenuEventArgs(ObjectBrowserItem item)
        {
            _item = item;
        }

        public ObjectBrowserItem Item
        {
            get { return _item; }
        }

        public ObjectBrowserVerbCollection Verbs
        {
            get { return _verbs; }
        }
    }
}
