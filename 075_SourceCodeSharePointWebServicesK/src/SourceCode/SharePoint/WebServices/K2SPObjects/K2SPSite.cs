using System;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A site collection as the web services hand it back, with its root web.
    /// </summary>
    [Serializable]
    public class K2SPSite
    {
        public Guid ID { get; set; }
        public string Url { get; set; }
        public K2SPWeb RootWeb { get; set; }

        public static K2SPSite CreateObject(SPSite site)
        {
            K2SPSite result = new K2SPSite();
            result.ID = site.ID;
            result.Url = site.Url;
            result.RootWeb = K2SPWeb.CreateObject(site.RootWeb, false, false);
            return result;
        }
    }
}
