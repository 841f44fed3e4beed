using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using SourceCode.SharePoint.Administration;

namespace SourceCode.Install.Common.Infrastructure
{
    /// <summary>
    /// The installer's view of the local farm's site collections; the sites it hands out are
    /// disposed with it.
    /// </summary>
    public class K2SPContext : IDisposable
    {
        private readonly List<SPSite> _sites = new List<SPSite>();

        public SPSite[] GetSiteCollections()
        {
            SPSite[] sites = new ContentService().GetSiteCollections();
            _sites.AddRange(sites);
            return sites;
        }

        public void Dispose()
        {
            foreach (SPSite site in _sites)
            {
                site.Dispose();
            }
            _sites.Clear();
        }
    }
}
