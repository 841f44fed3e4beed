/*
 * Builds fixed sets of Web and NavigationNode property selectors that name which properties the
 * client object model loads for the site plans. Each method returns a new array on every call, so
 * a caller may store it in plan data without sharing it with other callers. ReadCommands puts the
 * default web set and the node set into plan data when it builds its commands.
 */
#region Using Directives

using Microsoft.SharePoint.Client;
using System;
using System.Linq.Expressions;

using SharePointClient = Microsoft.SharePoint.Client;

#endregion Using Directives

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans
{
    public static class PropertyRetrievals
    {
        /// <summary>
        /// Full web set for single and listed sites; ReadCommands falls back to it when plan data
        /// holds no WebRetrievals of its own.
        /// </summary>
        public static Expression<Func<SharePointClient.Web, object>>[] GetDefaultWebRetrievals()
        {
            return new Expression<Func<SharePointClient.Web, object>>[]
            {
                w => w.Id,
                w => w.Title,
                w => w.Description,
                w => w.ServerRelativeUrl,
                w => w.HasUniqueRoleAssignments,
                w => w.Url,
                w => w.WebTemplate
            };
        }

        /// <summary>
        /// Differs from the default set by dropping WebTemplate and adding the Navigation sharing
        /// flag and both node collections, top bar and quick launch.
        /// </summary>
        public static Expression<Func<SharePointClient.Web, object>>[] GetWebRetrievalsForSiteCreation()
        {
            return new Expression<Func<SharePointClient.Web, object>>[]
            {
                w => w.Id,
                w => w.Title,
                w => w.Description,
                w => w.ServerRelativeUrl,
                w => w.HasUniqueRoleAssignments,
                w => w.Url,
                w => w.Navigation.UseShared,
                w => w.Navigation.TopNavigationBar,
                w => w.Navigation.QuickLaunch
            };
        }
    

        /// <summary>
        /// Gets the web values needed to find and change a site.
        /// </summary>
        public static Expression<Func<SharePointClient.Web, object>>[] GetMinimalWebRetrievals()
        {
            return new Expression<Func<SharePointClient.Web, object>>[]
            {
                w => w.Id,
                w => w.Title,
                w => w.ServerRelativeUrl,
                w => w.Url
            };
        }

        /// <summary>
        /// Gets the web values returned for each site of a site list.
        /// </summary>
        public static Expression<Func<SharePointClient.Web, object>>[] GetDefaultWebsRetrievals()
        {
            // Delegates instead of repeating the list, so the two sets stay identical and any
            // change to the default set changes this one too.
            return GetDefaultWebRetrievals();
        }

        /// <summary>
        /// Gets the quick launch node values that nodes are found by.
        /// </summary>
        public static Expression<Func<SharePointClient.NavigationNode, object>>[] GetNavigationNodeRetrievals()
        {
            // Children is included so each returned node carries its child collection as well as
            // the Id, Title and Url it is matched on.
            return new Expression<Func<SharePointClient.NavigationNode, object>>[]
            {
                n => n.Id,
                n => n.Title,
                n => n.Url,
                n => n.Children
            };
        }
    }
}
