using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface ISPCSOMDataService
    {
        /// <summary>
        /// Looks a list up by title, site and server.
        /// </summary>
        ISPList GetSharePointList(string title, string siteURL, string serverURL);

        // Note: This method will search by title. And if no SPList object came back, it will search by ID
        // This is coming from workflow and smartforms that stores the ID (in guid) from sharepoint as the title not the real title from sharepoint itself
        IEnumerable<ISPList> GetSharePointLists(string title, string siteURL, string serverURL);

        /// <summary>
        /// Also filters by list type.
        /// </summary>
        IEnumerable<ISPList> GetSharePointLists(string title, string type, string siteURL, string serverURL);

        /// <summary>
        /// To get a SPList object with given ListId in the specified SP siteUrl
        /// </summary>
        /// <param name="listId">Guid - the SharePoint list Id</param>
        /// <param name="siteUrl">String - the sharePoint site Url</param>
        /// <returns>ISPList - will be null if no object found</returns>
        ISPList GetListById(Guid listId, string siteUrl);

        /// <summary>
        /// To get a SPList object with given ListId in the specified SP web(serverUrl) rootUrl
        /// </summary>
        /// <param name="listId">Guid - the SharePoint list Id</param>
        /// <param name="relativeSiteUrl">The SP web site's relative Url. If set to null or blank, the SP root web will be used.</param>
        /// <returns>ISPList - will be null if no object found</returns>
        ISPList GetListById(Guid listId, string serverUrl, string relativeSiteUrl);

        /// <summary>
        /// Get SPList by list's title in the specified SP host site(siteUrl). The title must be an Exact match
        /// </summary>
        /// <param name="title"></param>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        ISPList GetListByTitle(string title, string siteUrl);

        /// <summary>
        /// Get SPList by list's title in the specified SP rootweb(serverUrl). The title must be an Exact match
        /// </summary>
        /// <param name="title"></param>
        /// <param name="relativeSiteUrl">The SP web site's relative Url. If set to null or blank, the SP root web will be used.</param>
        /// <returns></returns>
        ISPList GetListByTitle(string title, string serverUrl, string relativeSiteUrl);

        //Create list
        void CreateList(ISPList list);

        // Eventreceiver methods
        ISPEventReceiver GetEventReceiver(string eventReceiverName, string listTitle, string serverURL, string siteURL);

        /// <summary>
        /// Returns every event receiver that matches the name on the given list.
        /// </summary>
        IEnumerable<ISPEventReceiver> GetEventReceivers(string eventReceiverName, string listTitle, string serverURL, string siteURL);

        /// <summary>
        /// Registers the given receiver on the list it refers to.
        /// </summary>
        void RegisterSharePointListEventReceiver(ISPEventReceiver eventReceiver);

        // SharePoint site methods
        ISPSite GetSharePointSite(string siteURL, string serverURL);

        /// <summary>
        /// Returns all sites that match the site URL on the server.
        /// </summary>
        IEnumerable<ISPSite> GetSharePointSites(string siteURL, string serverURL);

        /// <summary>
        /// Finds a site through a known server object and its root web URL.
        /// </summary>
        ISPSite GetSharePointSite(string siteURL, ISPServer server, string rootWebUrl);

        // SharePoint field methods
        ISPField GetSharePointField(string fieldName, string listTitle, string serverURL, string siteURL);

        /// <summary>
        /// Returns all fields that match the name in the given list.
        /// </summary>
        IEnumerable<ISPField> GetSharePointFields(string fieldName, string listTitle, string serverURL, string siteURL);
    }
}
