// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A site collection held in memory. Opening a URL again (or the id) in this process gives
    /// the same root web, lists and features, as a content database would; a URL not opened
    /// before starts a new, empty site collection with a root web.
    /// </summary>
    public class SPSite : IDisposable
    {
        static readonly List<SPSite> _opened = new List<SPSite>();

        SPWeb _rootWeb;
        SPFeatureCollection _features;
        SPUser _systemAccount;
        SPGroupCollection _groups;
        SPUserCollection _users;
        SPUserCollection _administrators;

        public SPSite(string requestUrl)
        {
            Uri uri = new Uri(requestUrl);
            SPSite known = Find(s => s.Url.TrimEnd('/').Equals(uri.GetLeftPart(UriPartial.Authority) + uri.AbsolutePath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                ?? Find(s => s.Url.TrimEnd('/').Equals(uri.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase));
            if (known != null)
                Share(known);
            else
            {
                // SharePoint would throw FileNotFoundException for a URL that has no site
                // collection, while here a new one is created.
                Url = (uri.GetLeftPart(UriPartial.Authority) + uri.AbsolutePath).TrimEnd('/');
                ID = Guid.NewGuid();
                _features = new SPFeatureCollection(this);
                _systemAccount = new SPUser(@"SHAREPOINT\system", "System Account") { UserToken = new SPUserToken(@"SHAREPOINT\system") };
                _groups = new SPGroupCollection();
                _users = new SPUserCollection();
                _administrators = new SPUserCollection();
                _rootWeb = new SPWeb(this, null, Url, "");
                try
                {
                    WebApplication = SPWebApplication.Lookup(uri);
                    WebApplication.Sites.Register(this);
                }
                catch (SPFarmNotAvailableException)
                {
                }
                lock (_opened) _opened.Add(this);
            }
        }

        public SPSite(string requestUrl, SPUserToken userToken)
            : this(requestUrl)
        {
            UserToken = userToken;
        }

        public SPSite(Guid id, SPUserToken userToken)
            : this(id)
        {
            UserToken = userToken;
        }

        public SPSite(Guid id)
        {
            SPSite known = Find(s => s.ID == id);
            if (known == null)
                throw new System.IO.FileNotFoundException("The site with the id " + id + " could not be found.");
            Share(known);
        }

        static SPSite Find(Predicate<SPSite> match)
        {
            lock (_opened) return _opened.Find(match);
        }

        void Share(SPSite known)
        {
            Url = known.Url;
            ID = known.ID;
            WebApplication = known.WebApplication;
            _rootWeb = known._rootWeb;
            _features = known._features;
            _systemAccount = known._systemAccount;
            _groups = known._groups;
            _users = known._users;
            _administrators = known._administrators;
        }

        public Guid ID { get; private set; }

        public string Url { get; private set; }

        public SPUserToken UserToken { get; private set; }

        public bool CatchAccessDeniedException { get; set; }

        public SPWebApplication WebApplication { get; private set; }

        public SPWeb RootWeb
        {
            get { return _rootWeb; }
        }

        public SPWebCollection AllWebs
        {
            get { return new SPWebCollection(_rootWeb, true); }
        }

        /// <summary>
        /// The site templates for a language: the team site and the blank site.
        /// </summary>
        public SPWebTemplateCollection GetWebTemplates(uint lcid)
        {
            // The lcid is ignored and only these two fixed templates come back, whereas SharePoint
            // lists every template installed for that language.
            return new SPWebTemplateCollection(new[] { new SPWebTemplate("STS#0", "Team Site"), new SPWebTemplate("STS#1", "Blank Site") });
        }

        /// <summary>
        /// The site templates uploaded to the site collection's gallery: none here.
        /// </summary>
        public SPWebTemplate[] GetCustomWebTemplates(uint lcid)
        {
            return new SPWebTemplate[0];
        }

        public SPFeatureCollection Features
        {
            get { return _features; }
        }

        public SPUser SystemAccount
        {
            get { return _systemAccount; }
        }

        internal SPGroupCollection Groups
        {
            get { return _groups; }
        }

        internal SPUserCollection Users
        {
            get { return _users; }
        }

        internal SPUserCollection Administrators
        {
            get { return _administrators; }
        }

        public string HostName
        {
            get { return new Uri(Url).Host; }
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            foreach (SPWeb web in AllWebs)
                if (web.ID == gWebId)
                    return web;
            throw new System.IO.FileNotFoundException("There is no web with the id " + gWebId + ".");
        }

        public SPWeb OpenWeb()
        {
            return _rootWeb;
        }

        public SPWeb OpenWeb(string strUrl)
        {
            string relative = strUrl ?? "";
            if (relative.StartsWith(Url, StringComparison.OrdinalIgnoreCase))
                relative = relative.Substring(Url.Length);
            relative = relative.Trim('/');
            if (relative.Length == 0)
                return _rootWeb;
            SPWeb web = _rootWeb.FindWeb(relative);
            if (web == null)
                throw new System.IO.FileNotFoundException("There is no web named \"" + strUrl + "\".");
            return web;
        }

        public override bool Equals(object obj)
        {
            SPSite other = obj as SPSite;
            return other != null && other.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public void Close()
        {
        }

        /// <summary>
        /// Releases nothing, whereas in SharePoint disposing a site frees its unmanaged resources.
        /// The shared state here stays reachable by URL or id.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
