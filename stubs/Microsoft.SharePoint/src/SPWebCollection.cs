// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The sub-webs of a web.
    /// </summary>
    public class SPWebCollection : IEnumerable
    {
        readonly SPWeb _parent;
        readonly List<SPWeb> _webs = new List<SPWeb>();
        readonly bool _all;

        /// <summary>
        /// All webs of a site collection, its root first; Add creates a web under the root.
        /// </summary>
        internal SPWebCollection(SPWeb root, bool all)
        {
            _parent = root;
            _all = true;
        }

        List<SPWeb> Webs
        {
            get
            {
                if (!_all)
                    return _webs;
                List<SPWeb> all = new List<SPWeb>();
                Collect(_parent, all);
                return all;
            }
        }

        static void Collect(SPWeb web, List<SPWeb> all)
        {
            all.Add(web);
            foreach (SPWeb sub in web.Webs)
                Collect(sub, all);
        }

        internal SPWebCollection(SPWeb parent)
        {
            _parent = parent;
        }

        public int Count
        {
            get { return Webs.Count; }
        }

        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, SPWebTemplate webTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            return Add(strWebUrl, strTitle, strDescription, nLCID, webTemplate.Name, useUniquePermissions, bConvertIfThere);
        }

        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            if (_all)
                return _parent.Webs.Add(strWebUrl, strTitle, strDescription, nLCID, strWebTemplate, useUniquePermissions, bConvertIfThere);
            SPWeb web = new SPWeb(_parent.Site, _parent, _parent.Url.TrimEnd('/') + "/" + strWebUrl.Trim('/'), strTitle);
            web.Language = nLCID;
            _webs.Add(web);
            return web;
        }

        public SPWeb this[int index]
        {
            get { return Webs[index]; }
        }

        /// <summary>
        /// The sub web with the name; one that does not exist when there is none.
        /// </summary>
        public SPWeb this[string name]
        {
            get
            {
                SPWeb web = Webs.Find(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
                return web ?? new SPWeb(_parent.Site, _parent, _parent.Url.TrimEnd('/') + "/" + name, name) { Exists = false };
            }
        }

        public SPWeb this[Guid id]
        {
            get
            {
                SPWeb web = Webs.Find(w => w.ID == id);
                if (web == null)
                    throw new System.IO.FileNotFoundException("There is no web with the id " + id + ".");
                return web;
            }
        }

        /// <summary>
        /// A new team site at the URL under the parent web.
        /// </summary>
        public SPWeb Add(string strWebUrl)
        {
            return Add(strWebUrl, string.Empty, string.Empty, 1033, "STS", false, false);
        }

        public void Delete(string strWebUrl)
        {
            _webs.RemoveAll(w => string.Equals(w.Url.TrimEnd('/'), _parent.Url.TrimEnd('/') + "/" + strWebUrl.Trim('/'), StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPWeb>(Webs).GetEnumerator();
        }
    }
}
