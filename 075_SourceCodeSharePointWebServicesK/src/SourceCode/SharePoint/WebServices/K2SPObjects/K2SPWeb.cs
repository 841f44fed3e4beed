/*
 * Copies a SharePoint web's ID, titles, URLs and template into a serializable K2SPWeb. When
 * collections are asked for, it also converts each list and each direct sub web, both with
 * collections off, so the result is exactly two levels deep; without them Lists and Webs stay
 * null.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A web as the web services hand it back; with collections, its lists and sub webs.
    /// </summary>
    [Serializable]
    public class K2SPWeb
    {
        public Guid ID { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string ServerRelativeUrl { get; set; }
        public string WebTemplate { get; set; }
        public K2SPList[] Lists { get; set; }
        public K2SPWeb[] Webs { get; set; }

        public static K2SPWeb CreateObject(SPWeb web, bool includeObjects, bool includeCollections)
        {
            K2SPWeb result = new K2SPWeb();
            result.ID = web.ID;
            result.Title = web.Title;
            result.Name = web.Name;
            result.Description = web.Description;
            result.Url = web.Url;
            result.ServerRelativeUrl = web.ServerRelativeUrl;
            result.WebTemplate = web.WebTemplate;
            if (includeCollections)
            {
                List<K2SPList> lists = new List<K2SPList>();
                foreach (SPList list in web.Lists)
                    lists.Add(K2SPList.CreateObject(list, includeObjects, false, false));
                result.Lists = lists.ToArray();
                List<K2SPWeb> webs = new List<K2SPWeb>();
                // Each SPWeb handed out by the Webs collection is disposed by the using once its
                // copy is built, while the web passed in stays open for its caller to dispose.
                foreach (SPWeb subWeb in web.Webs)
                    using (subWeb)
                        webs.Add(K2SPWeb.CreateObject(subWeb, includeObjects, false));
                result.Webs = webs.ToArray();
            }
            return result;
        }
    }
}
