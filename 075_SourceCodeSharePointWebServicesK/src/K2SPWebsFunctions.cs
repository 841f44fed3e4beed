#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;
using System.Web.Services;
using Microsoft.SharePoint;

using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.Administration;
using SourceCode.SharePoint.Administration.Core;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using Microsoft.SharePoint.Navigation;

#endregion

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    public static class K2SPWebsFunctions
    {
        /// <summary>
        /// Gets the web associated with the supplied object.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>
        /// <returns>
        /// <para>The web.</para>
        /// </returns>
        public static K2SPWeb GetWeb(SPObject spObject)
        {
            // Only the bare web is wrapped here, without its child objects or collections, which
            // keeps this call light.
            return K2SPWeb.CreateObject(spObject.SPWeb, false, false);
        }

        /// <summary>
        /// Gets the parent web.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>
        /// <returns>
        /// <para>The parent web.</para>
        /// </returns>
        public static K2SPWeb GetParentWeb(SPObject spObject)
        {
            // A site-collection root web has no parent web. In that case the caller receives null
            // instead of an exception.
            if (spObject.SPWeb.ParentWeb == null)
                return null;
            return K2SPWeb.CreateObject(spObject.SPWeb.ParentWeb, false, false);
        }

        /// <summary>
        /// Gets the subwebs.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>>
        /// <param name="includeObjects">
        /// <para>Type: <see cref="System.Boolean"/> </para>
        /// <para>To include the objects in the results pass true otherwise pass false.</para>
        /// </param>
        /// <param name="includeCollections">
        /// <para>Type: <see cref="System.Boolean"/> </para>
        /// <para>To include the collections in the results pass true otherwise pass false.</para>
        /// </param>
        /// <returns>
        /// <para>The subwebs.</para>
        /// </returns>
        public static K2SPWeb[] GetSubWebs(SPObject spObject, bool includeObjects, bool includeCollections)
        {
            SPWebCollection spWebs = spObject.SPWeb.Webs;
            // The capacity is set to the sub-site count, so the list does not need to grow while
            // it is filled.
            List<K2SPWeb> k2spWebs = new List<K2SPWeb>(spWebs.Count);

            // Only the direct children of the selected site are returned, not deeper descendants.
            // A site with no sub-sites gives an empty array.
            foreach (SPWeb spWeb in spWebs)
                using (spWeb)
                    k2spWebs.Add(K2SPWeb.CreateObject(spWeb, includeObjects, includeCollections));

            return k2spWebs.ToArray();
        }

        /// <summary>
        /// This overload wraps each site with child objects and collections left out.
        /// </summary>
        internal static List<K2SPWeb> GetWebs(SPWebCollection spWebs)
        {
            return GetWebs(spWebs, false, false);
        }

        internal static List<K2SPWeb> GetWebs(SPWebCollection spWebs, bool includeObjects, bool includeCollections)
        {
            List<K2SPWeb> k2spWebs = new List<K2SPWeb>(spWebs.Count);

            // Sites are read by index, so the result keeps the order of the collection.
            for (int i = 0; i < spWebs.Count; i++)
                using (SPWeb spWeb = spWebs[i])
                    k2spWebs.Add(K2SPWeb.CreateObject(spWeb, includeObjects, includeCollections));

            return k2spWebs;
        }

        /// <summary>
        /// Determines whether an existing site already exists using the specified object.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>
        /// <returns>
        /// <para>True if the site exists otherwise false</para>
        /// </returns>
        public static bool Exists(SPObject spObject)
        {
            // This reflects the Exists flag of the web the object already points to. No new lookup
            // by URL is made here.
            return spObject.SPWeb.Exists;
        }

        /// <summary>
        /// Creates the web.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>
        /// <param name="webURL">
        /// <para>Type: <see cref="System.String"/></para>
        /// <para>The relative web url.</para>
        /// </param>
        /// <param name="title">
        /// <para>Type: <see cref="System.String"/></para>
        /// <para>The web title.</para>
        /// </param>
        /// <param name="description">
        /// <para>Type: <see cref="System.String"/></para>
        /// <para>The web description.</para>
        /// </param>
        /// <param name="webTempate">
        /// <para>Type: <see cref="System.String"/></para>
        /// <para>The web template ID.</para>
        /// </param>
        /// <param name="useUniquePermissions">
        /// <para>Type: <see cref="System.Boolean"/></para>
        /// <para>To use unique permissions pass true otherwise pass false.</para>
        /// </param>
        /// <param name="useNavigationInheritance">
        /// <para>Type: <see cref="System.Boolean"/></para>
        /// <para>To use navigation inheritance pass true otherwise pass false.</para>
        /// </param>
        public static void CreateWeb(SPObject spObject, string webURL, string title, string description, string webTempate, bool useUniquePermissions, bool useNavigationInheritance)
        {
            // Webs.Add builds the new sub-site from the webTempate argument, using the language of
            // the parent site.
            SPWeb spWeb = spObject.SPWeb.Webs.Add(webURL, title, description, spObject.SPWeb.Language, webTempate, false, false);
            spWeb.Title = title;
            spWeb.Description = description;

            // BreakRoleInheritance(true) copies the parent's role assignments onto the new site
            // before it stops inheriting, so users keep their current access. When the flag is
            // false, the new site keeps inheriting permissions from its parent.
            if (useUniquePermissions)
                spWeb.BreakRoleInheritance(true);

            // The navigation flag is written to Navigation.UseShared, as EditWebSettings does.
            spWeb.Navigation.UseShared = useNavigationInheritance;
            // Title, description and navigation changes are not saved until this Update call
            // runs.
            spWeb.Update();
            spWeb.Dispose();
        }

        /// <summary>
        /// Edits the web settings.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>
        /// <param name="serverRelativeURL">
        /// <para>Type: <see cref="System.String"/></para>
        /// <para>The server relative URL.</para>
        /// </param>
        /// <param name="title">
        /// <para>Type: <see cref="System.String"/></para>
        /// <para>The web title.</para>
        /// </param>
        /// <param name="description">
        /// <para>Type: <see cref="System.String"/></para>
        /// <para>The web description.</para>
        /// </param>
        /// <param name="webTempate">
        /// <para>Type: <see cref="System.String"/></para>
        /// <para>The web template ID.</para>
        /// </param>
        /// <param name="breakRoleInheritance">
        /// <para>Type: <see cref="System.Boolean"/></para>
        /// <para>To break role inheritance pass true otherwise pass false.</para>
        /// </param>
        /// <param name="useNavigationInheritance">
        /// <para>Type: <see cref="System.Boolean"/></para>
        /// <para>To use navigation inheritance pass true otherwise pass false.</para>
        /// </param>
        public static void EditWebSettings(SPObject spObject, string serverRelativeURL, string title, string description,
                                        string webTempate, bool breakRoleInheritance, bool useNavigationInheritance)
        {
            spObject.SPWeb.Title = title;
            spObject.SPWeb.Description = description;

            // When the flag is false, the current inheritance state is left as it is. This method
            // never restores inheritance on a site that already has unique permissions.
            if (breakRoleInheritance)
                spObject.SPWeb.BreakRoleInheritance(true);

            spObject.SPWeb.Navigation.UseShared = useNavigationInheritance;
            // Moving the site by assigning ServerRelativeUrl happens after the title, description,
            // role and navigation changes, so the single Update call below saves all of them
            // together.
            spObject.SPWeb.ServerRelativeUrl = serverRelativeURL;
            spObject.SPWeb.Update();
        }

        /// <summary>
        /// Deletes the web.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>
        /// <param name="relativeWebURL">
        /// <para>Type: <see cref="System.String"/></para>
        /// <para>The relative web url.</para>
        /// </param>
        public static void DeleteWeb(SPObject spObject, string relativeWebURL)
        {
            // The URL is resolved against the sub-sites of the selected site, not against the site
            // collection.
            spObject.SPWeb.Webs.Delete(relativeWebURL);
            spObject.SPWeb.Update();
        }

        /// <summary>
        /// Gets the web part catalog list.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>
        /// <returns>
        /// <para>The web part catalog library.</para>
        /// </returns>
        public static K2SPList GetWebPartCatalogList(SPObject spObject)
        {
            // The convenience overload asks for everything: objects, collections and long
            // operations are all set to true.
            return GetWebPartCatalogList(spObject, true, true, true);
        }

        /// <summary>
        /// Gets the web part catalog list.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>
        /// <param name="includeObjects">
        /// <para>Type: <see cref="System.Boolean"/> </para>
        /// <para>To include the objects in the results pass true otherwise pass false.</para>
        /// </param>
        /// <param name="includeCollections">
        /// <para>Type: <see cref="System.Boolean"/> </para>
        /// <para>To include the collections in the results pass true otherwise pass false.</para>
        /// </param>
        /// <param name="includeLongOperations">
        /// <para>Type: <see cref="System.Boolean"/> </para>
        /// <para>To include the long operations in the results pass true otherwise pass false.</para>
        /// </param>
        /// <returns>
        /// <para>The web part catalog library.</para>
        /// </returns>
        public static K2SPList GetWebPartCatalogList(SPObject spObject, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            // Only this overload checks for a null object. The other members dereference spObject
            // straight away.
            if (spObject == null)
                throw new ArgumentNullException(Resources.K2SPSharedResources.errorSPObjectNull.Replace("{0}", "K2SPWebsFunctions").Replace("{1}", "GetWebPartCatalogList"));

            // The web part gallery is always read from the site collection's root web. The result
            // is the same no matter which sub-site the object points to.
            return K2SPList.CreateObject(spObject.SPWeb.Site.RootWeb.GetCatalog(SPListTemplateType.WebPartCatalog), includeObjects, includeCollections, includeLongOperations);
        }

        /// <summary>
        /// Gets the web part catalog.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>
        /// <returns>
        /// <para>The web part catalog.</para>
        /// </returns>
        public static List<K2SPListItem> GetWebPartCatalog(SPObject spObject)
        {
            // Like the list overload, this reads the gallery from the root web rather than from
            // the selected site.
            SPList spList = spObject.SPWeb.Site.RootWeb.GetCatalog(SPListTemplateType.WebPartCatalog);
            List<K2SPListItem> k2spListItems = new List<K2SPListItem>();

            // Every item in the gallery is wrapped one by one, so the work grows with the size of
            // the gallery. An empty gallery gives back an empty list, not null.
            foreach (SPListItem item in spList.Items)
            {
                K2SPListItem k2spListItem = K2SPListItem.CreateObject(item);
                k2spListItems.Add(k2spListItem);
            }

            return k2spListItems;
        }

        /// <summary>
        /// Checks to see if the user has the required permissions.
        /// </summary>
        /// <param name="spObject">
        /// <para>Type: <see cref="SPObject"/></para>
        /// <para>The currently selected object</para>
        /// </param>
        /// <param name="permissions">
        /// <para>Type: <see cref="SPBasePermissions"/></para>
        /// <para>The permissions to check.</para>
        /// </param>
        /// <param name="login">
        /// <para>Type: <see cref="System.String"/></para>
        /// <para>The login.</para>
        /// </param>
        /// <returns>
        /// <para>True if the user has the required permissions otherwise false.</para>
        /// </returns>
        public static bool DoesUserHavePermissions(SPObject spObject, SPBasePermissions permissions, string login)
        {
            // The check is made against the selected site, using that site's own or inherited role
            // assignments. The result is true only when the login holds every one of the requested
            // permission flags.
            return spObject.SPWeb.DoesUserHavePermissions(login, permissions);
        }
    }
}
