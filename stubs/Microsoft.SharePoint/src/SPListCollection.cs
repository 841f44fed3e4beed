// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The lists of a web, by title or id.
    /// </summary>
    public class SPListCollection : IEnumerable
    {
        readonly SPWeb _web;
        readonly List<SPList> _lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            _web = web;
        }

        public int Count
        {
            get { return _lists.Count; }
        }

        public SPList this[string title]
        {
            get
            {
                SPList list = TryGetList(title);
                if (list == null)
                    throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + _web.Url + "'.");
                return list;
            }
        }

        public SPList this[Guid id]
        {
            get
            {
                foreach (SPList list in _lists)
                    if (list.ID == id)
                        return list;
                throw new ArgumentException("List does not exist: " + id);
            }
        }

        public SPList GetList(Guid id, bool fetchMetadata)
        {
            // fetchMetadata is ignored because every list here is already in memory.
            return this[id];
        }

        public SPList TryGetList(string title)
        {
            foreach (SPList list in _lists)
                if (string.Equals(list.Title, title, StringComparison.OrdinalIgnoreCase))
                    return list;
            return null;
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            if (TryGetList(title) != null)
                throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
            SPList list = new SPList(_web, title, description, templateType);
            _lists.Add(list);
            return list.ID;
        }

        public void Delete(Guid id)
        {
            _lists.Remove(this[id]);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPList>(_lists).GetEnumerator();
        }
    }
}
