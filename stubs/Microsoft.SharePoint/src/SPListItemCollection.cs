// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Items of a list, or those a query selected.
    /// </summary>
    public class SPListItemCollection : IEnumerable
    {
        readonly SPList _list;
        readonly List<SPListItem> _items;

        internal SPListItemCollection(SPList list, List<SPListItem> items)
        {
            _list = list;
            _items = items;
        }

        /// <summary>
        /// A new item of the list; Update on it saves it.
        /// </summary>
        public SPList List
        {
            get { return _list; }
        }

        public SPListItem Add()
        {
            return _list.AddItem();
        }

        public void DeleteItemById(int id)
        {
            _list.GetItemById(id).Delete();
            _items.RemoveAll(item => item.ID == id);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public SPListItem this[int index]
        {
            get { return _items[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
