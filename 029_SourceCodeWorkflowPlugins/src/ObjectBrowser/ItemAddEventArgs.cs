using System;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Data of the item add events. Index is the insert position, or -1 when the item is appended.
    /// </summary>
    public class ItemAddEventArgs : EventArgs
    {
        private ObjectBrowserItem _newItem;
        private int _index;

        public ItemAddEventArgs(ObjectBrowserItem newItem, int index)
        {
            _newItem = newItem;
            _index = index;
        }

        public ObjectBrowserItem NewItem
        {
            get { return _newItem; }
        }

        public int Index
        {
            get { return _index; }
        }
    }
}
