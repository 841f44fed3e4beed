/*
 * Carries the ObjectBrowserItem being removed to the handlers of item remove events. The item is
 * fixed when the args are built and is read through RemoveItem.
 */
using System;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Data of the item remove events.
    /// </summary>
    public class ItemRemoveEventArgs : EventArgs
    {
        private ObjectBrowserItem _removeItem;

        public ItemRemoveEventArgs(ObjectBrowserItem removeItem)
        {
            _removeItem = removeItem;
        }

        public ObjectBrowserItem RemoveItem
        {
            get { return _removeItem; }
        }
    }
}
